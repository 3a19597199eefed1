/*
 * Requests a login access URL for a device, with debug and auto-login flags.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class GetAccessUrlRequestModel
    {
        public string device_id { get; set; }
        public bool debug_user { get; set; }
        public bool auto_login { get; set; }
    }
}
