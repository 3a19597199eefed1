/*
 * Per-content installation entry: UserSettingDataHelper keeps a list of these, finds one by cuid
 * and reads its install_location from it.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class InstallationInfo
    {
        public string cuid { get; set; }
        public string content_name { get; set; }
        public string install_location { get; set; }
        public string install_dir_name { get; set; }
        public bool installed { get; set; }
    }
}
