/*
 * View data of the home page: the server and error URLs, the selected content and page, an
 * optional tab, the app version and start options.
 */
using Ocean.Commons.Defines;

namespace Ocean.Launcher.ViewModels
{
    public class HomeModel
    {
        public string hostUrl { get; set; }
        public string errorUrl { get; set; }
        public string cuid { get; set; }
        public SendMainPageDefine page { get; set; }
        public ContentTabType? tabType { get; set; }
        public string appVersion { get; set; }
        /// <summary>
        /// Started from a content's shortcut.
        /// </summary>
        public bool shortcutStart { get; set; }
        public bool startAnimeSkip { get; set; }
    }
}
