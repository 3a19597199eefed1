/*
 * Status values of the launcher app: None is 0, and Nomal through Quiting are numbered 1 to 6 in
 * order.
 */
namespace Ocean.Launcher.Models
{
    public enum AppStatus
    {
        None = 0,
        Nomal,
        TrayOnly,
        Update,
        Maintenance,
        Error,
        Quiting,
    }
}
