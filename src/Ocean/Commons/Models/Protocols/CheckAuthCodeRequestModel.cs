/*
 * Checks an auth code that was entered for an account on one device.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class CheckAuthCodeRequestModel
    {
        public string acc_id { get; set; }
        public string device_id { get; set; }
        public string auth_code { get; set; }
    }
}
