/*
 * Content progress states reported in ContentStateResultModel. None is zero, so an unset field
 * reads as None.
 */
namespace Ocean.Commons.Defines
{
    public enum ContentState
    {
        None,
        InstallDownloading,
        UpdateDownloading,
        Installing,
        Updating,
        UnInstalling,
        Checking,
        Relocating,
        Maintenance
    }
}
