/*
 * Sends a mail auth code for an account and device.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class SendMailAuthCodeRequestModel
    {
        public string acc_id { get; set; }
        public string device_id { get; set; }
    }
}
