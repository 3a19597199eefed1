/*
 * Requests the avatar list for an account in a given language.
 */
using Ocean.Commons.Defines;

namespace Ocean.Commons.Models.Protocols
{
    public class GetUserAvatarListRequestModel
    {
        public string acc_id { get; set; }
        public LanguageDefine language { get; set; }
    }
}
