/*
 * Pipe request payload carrying a single cuid string, serialized to JSON as the message data.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class CreateShortcutsRequestModel
    {
        public string cuid { get; set; }
    }
}
