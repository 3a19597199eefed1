namespace Ocean.Launcher.Models
{
    /// <summary>
    /// Steps of the launcher sign-in, in the order they are reached.
    /// </summary>
    public enum LauncherLoginProgress
    {
        ServerAuthenticated = 0,
        LoadUserSettingData,
        SignalConnected,
        Completed,
    }
}
