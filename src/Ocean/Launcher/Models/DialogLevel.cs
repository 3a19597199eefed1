/*
 * Severity of a dialog; ShowDebugErrorDialog in WindowControlHelper always uses Error.
 */
namespace Ocean.Launcher.Models
{
    public enum DialogLevel
    {
        Info = 0,
        Error,
    }
}
