/*
 * Identifies the origin of a stack-trace report, with Client as the only value.
 */
namespace Ocean.Commons.Defines
{
    public enum SystemType
    {
        Client
    }
}
