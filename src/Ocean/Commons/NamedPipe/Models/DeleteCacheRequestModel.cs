/*
 * Empty pipe request: its class name becomes the message type, and its data serializes to an empty
 * JSON object.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class DeleteCacheRequestModel
    {
    }
}
