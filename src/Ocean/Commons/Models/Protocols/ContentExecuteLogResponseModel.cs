/*
 * Serves as the empty reply body for the content launch log.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class ContentExecuteLogResponseModel
    {
    }
}
