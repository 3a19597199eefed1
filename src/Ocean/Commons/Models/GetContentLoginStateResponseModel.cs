/*
 * Content login-state reply with the outcome, a BaseError code, the content's cuid and a code
 * string. Unset enums read as their first member.
 */
using Ocean.Commons.Defines;

namespace Ocean.Commons.Models
{
    public class GetContentLoginStateResponseModel
    {
        public LoginState login_state { get; set; }
        public BaseError error_code { get; set; }
        public string cuid { get; set; }
        public string code { get; set; }
    }
}
