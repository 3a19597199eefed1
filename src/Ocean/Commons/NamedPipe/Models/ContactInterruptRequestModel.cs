/*
 * Named-pipe request for interrupt info about one content.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class ContactInterruptRequestModel
    {
        public string cuid { get; set; }
    }
}
