/*
 * Named-pipe request to check one content.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class ContentCheckRequestModel
    {
        public string cuid { get; set; }
    }
}
