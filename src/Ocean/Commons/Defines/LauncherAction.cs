/*
 * Lists launcher actions: login, logout, quit, stopping the service and self-update.
 */
namespace Ocean.Commons.Defines
{
    public enum LauncherAction
    {
        Login,
        Logout,
        Quit,
        StopService,
        LauncherUpdate
    }
}
