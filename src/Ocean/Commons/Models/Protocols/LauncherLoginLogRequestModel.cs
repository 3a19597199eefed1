/*
 * Launcher login log with the account, device and browser, plus OS, memory, processor and
 * graphics-board descriptions, all as strings.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class LauncherLoginLogRequestModel
    {
        public string acc_id { get; set; }
        public string browser { get; set; }
        public string device_id { get; set; }
        public string OS { get; set; }
        public string memory { get; set; }
        public string processor { get; set; }
        public string graphic_board { get; set; }
    }
}
