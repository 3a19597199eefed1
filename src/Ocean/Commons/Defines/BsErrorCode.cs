/*
 * Lists the bridge-service failure kinds: a general error, a timeout or maintenance.
 */
namespace Ocean.Commons.Defines
{
    public enum BsErrorCode
    {
        Error,
        TimeOut,
        Maintenance
    }
}
