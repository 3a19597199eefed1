/*
 * Named-pipe request to play a content, noting whether the launch came from a shortcut.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class ContentPlayRequestModel
    {
        public string cuid { get; set; }
        public bool isFromShortcut { get; set; }
    }
}
