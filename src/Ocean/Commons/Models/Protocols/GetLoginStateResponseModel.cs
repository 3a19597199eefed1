/*
 * Login state reply with the outcome, a penalty date string, the auth-code requirement, the
 * account id and the mail address. login_state reads as Success when it is absent.
 */
using Ocean.Commons.Defines;

namespace Ocean.Commons.Models.Protocols
{
    public class GetLoginStateResponseModel
    {
        public LoginState login_state { get; set; }
        public string penalty_date { get; set; }
        public bool check_auth_code { get; set; }
        public string acc_id { get; set; }
        public string mail_address { get; set; }
    }
}
