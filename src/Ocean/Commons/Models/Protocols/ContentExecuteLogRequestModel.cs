/*
 * Logs a content launch with the account, content id, language and whether it started from a
 * shortcut.
 */
using Ocean.Commons.Defines;

namespace Ocean.Commons.Models.Protocols
{
    public class ContentExecuteLogRequestModel
    {
        public string acc_id { get; set; }
        public string content_unique_id { get; set; }
        public LanguageDefine language { get; set; }
        public bool from_shortcut { get; set; }
    }
}
