/*
 * Named-pipe request to update one content.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class ContentUpdateRequestModel
    {
        public string cuid { get; set; }
    }
}
