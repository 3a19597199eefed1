namespace Ocean.Commons.Defines
{
    /// <summary>Command-line switches of the launcher.</summary>
    public static class ClientStartArgument
    {
        public const string ForceUpdate = "force-update";
        /// <summary>Start from the OS start-up entry (tray only).</summary>
        public const string StartupTray = "startup-tray";
        /// <summary>cuid of a start from a content's shortcut.</summary>
        public const string ShortCutCuid = "cuid";
    }
}
