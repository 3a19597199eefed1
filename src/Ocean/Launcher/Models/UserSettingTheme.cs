namespace Ocean.Launcher.Models
{
    /// <summary>
    /// Per-content theme of the user settings.
    /// </summary>
    public class UserSettingTheme
    {
        public string cuid { get; set; }
        public string BackgroundUrl { get; set; }
        public string FontColor { get; set; }
        public string BackgroundColor { get; set; }
    }
}
