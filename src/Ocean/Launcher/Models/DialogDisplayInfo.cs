namespace Ocean.Launcher.Models
{
    /// <summary>
    /// What a dialog shows.
    /// </summary>
    public class DialogDisplayInfo
    {
        public string title { get; set; }
        public string message { get; set; }
        public DialogType type { get; set; }
        public DialogLevel level { get; set; }
        /// <summary>
        /// Window the dialog belongs to; null when no launcher window is open.
        /// </summary>
        public WindowType? parent { get; set; }
        /// <summary>
        /// Quit the app after the dialog.
        /// </summary>
        public bool appQuit { get; set; }
        /// <summary>
        /// Name of the dialog's control ("tray_dialog", "app_quit_dialog_display", ...).
        /// </summary>
        public string controlId { get; set; }
        /// <summary>
        /// Initial folder of a DirectorySelect dialog.
        /// </summary>
        public string directory { get; set; }
    }
}
