/*
 * An item of the content list as deserialized from the server. TermsController looks items up by
 * cuid and renders one as the terms page model.
 */
using Ocean.Commons.Defines;

namespace Ocean.Commons.Models.Protocols
{
    /// <summary>An item of the content list (pc_contents / browser_contents).</summary>
    public class ContentInfo
    {
        /// <summary>
        /// This is the key used by GetContentInfo and by every named-pipe content request.
        /// </summary>
        public string cuid { get; set; }
        public string name { get; set; }
        public string icon_url { get; set; }
        public LoginType login_type { get; set; }
        public string execute_url { get; set; }
        public string support_page_url { get; set; }
        public string install_img_url { get; set; }
        public string install_dir_name { get; set; }
        public bool is_create_shortcut { get; set; }
        public string font_color { get; set; }
        public string terms_url { get; set; }
        public bool is_new { get; set; }
        public int launcher_index { get; set; }
        public int content_id { get; set; }
        public int environment { get; set; }
    }
}
