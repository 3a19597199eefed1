/*
 * Named-pipe request for one content's state.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class ContentStateRequestModel
    {
        public string cuid { get; set; }
    }
}
