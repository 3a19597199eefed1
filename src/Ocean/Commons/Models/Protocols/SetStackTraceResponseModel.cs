/*
 * Serves as the empty reply body for the stack-trace report.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class SetStackTraceResponseModel
    {
    }
}
