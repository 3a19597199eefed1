/*
 * Keys of system toasts; ReserveSystemToast only writes the key to its log.
 */
namespace Ocean.Launcher.Models
{
    public enum ToastKey
    {
        ContentStartLauncherMinimize = 0,
    }
}
