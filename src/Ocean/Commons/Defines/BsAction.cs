/*
 * The members have no explicit values, so they number from 0 in order, and inserting one shifts
 * every later number.
 */
namespace Ocean.Commons.Defines
{
    /// <summary>Actions pushed by the bridge service.</summary>
    public enum BsAction
    {
        Message,
        Maintenance,
        NotifyUpdateTotalSetting,
        ForceUpdateFinish,
        SetInstallDirectory,
        AppStart,
        SelfLauncherUpdate,
        PlayCompletedClose,
        InstallCommandError,
        UnInstallCommandError,
        UpdateLastAllToastTime
    }
}
