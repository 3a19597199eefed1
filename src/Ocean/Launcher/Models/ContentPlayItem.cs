namespace Ocean.Launcher.Models
{
    /// <summary>
    /// Argument of bs_content_play.
    /// </summary>
    public class ContentPlayItem
    {
        public string cuid { get; set; }
        public bool from_shortcut { get; set; }
    }
}
