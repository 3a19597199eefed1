/*
 * Tab layout of a content page, with tabs and their URLs, a background, the login type and colors.
 */
using System.Collections.Generic;
using Ocean.Commons.Defines;

namespace Ocean.Commons.Models.Protocols
{
    public class ContentTabResponseModel
    {
        public List<TabInfo> tabs { get; set; }
        public string background_url { get; set; }
        public LoginType login_type { get; set; }
        public string font_color { get; set; }
        public string background_color { get; set; }
        /// <summary>
        /// Typed as object so that any JSON shape passes through without a fixed model.
        /// </summary>
        public object unique_configs { get; set; }

        public class TabInfo
        {
            public ContentTabType tab_type { get; set; }
            public string url { get; set; }
        }
    }
}
