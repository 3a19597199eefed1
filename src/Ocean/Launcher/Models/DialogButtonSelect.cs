namespace Ocean.Launcher.Models
{
    /// <summary>
    /// Button chosen in a dialog. Yes, OK, Ok and ok are the same affirmative button.
    /// </summary>
    public enum DialogButtonSelect
    {
        Yes = 0,
        OK = Yes,
        Ok = Yes,
        ok = Yes,
        Cancel = 1,
        /// <summary>
        /// Folder dialog: pick another folder; the dialog stays open.
        /// </summary>
        Change = 2,
    }
}
