/*
 * Service activity states, where Idle is zero and therefore the default value.
 */
namespace Ocean.Commons.Defines
{
    public enum ServiceState
    {
        Idle,
        Executing,
        AccountChecking,
        InstallingUpdating
    }
}
