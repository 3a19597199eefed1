/*
 * Content list query with the language, the account, a content group key, and whether launcher
 * release notes are wanted.
 */
using Ocean.Commons.Defines;

namespace Ocean.Commons.Models.Protocols
{
    public class ContentListRequestModel
    {
        public LanguageDefine language { get; set; }
        public string acc_id { get; set; }
        public string content_group_key { get; set; }
        public bool releasenotes { get; set; }
    }
}
