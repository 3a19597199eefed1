/*
 * One setting change: SetUserSettingItem switches on target_name, parses target_value as text, and
 * uses cuid for entries kept per content.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class UpdateSettingItem
    {
        public string target_name { get; set; }
        public string target_key { get; set; }
        public string target_value { get; set; }
        public string cuid { get; set; }
    }
}
