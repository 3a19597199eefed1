/*
 * Empty response type; replies that carry no data deserialize into it from an empty JSON object.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class LauncherActionResponseModel
    {
    }
}
