/*
 * Named-pipe request to change one content's pause state.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class ContentChangePauseRequestModel
    {
        public string cuid { get; set; }
    }
}
