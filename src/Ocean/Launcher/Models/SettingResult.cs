/*
 * Outcome of changing one named setting: the target name and value, success, a message and the
 * content's cuid.
 */
namespace Ocean.Launcher.Models
{
    public class SettingResult
    {
        public string target_name { get; set; }
        public string target_value { get; set; }
        public bool isSuccess { get; set; }
        public string message { get; set; }
        public string cuid { get; set; }
    }
}
