/*
 * Pipe request payload naming one content by cuid for an install-info lookup.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class GetContentInstallInfoRequestModel
    {
        public string cuid { get; set; }
    }
}
