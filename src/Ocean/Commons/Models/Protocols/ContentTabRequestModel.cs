/*
 * Requests a content's tab layout by cuid, language and account.
 */
using Ocean.Commons.Defines;

namespace Ocean.Commons.Models.Protocols
{
    public class ContentTabRequestModel
    {
        public string cuid { get; set; }
        public LanguageDefine language { get; set; }
        public string acc_id { get; set; }
    }
}
