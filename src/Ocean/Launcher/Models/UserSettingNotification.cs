namespace Ocean.Launcher.Models
{
    public class UserSettingNotification
    {
        /// <summary>
        /// Ask before hiding the app in the tray.
        /// </summary>
        public bool app_quit_dialog_display { get; set; } = true;
    }
}
