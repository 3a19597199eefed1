/*
 * Named-pipe install request giving the content, a target directory, and whether to resume.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class ContentInstallRequestModel
    {
        public string cuid { get; set; }
        public string install_dir { get; set; }
        public bool resumption { get; set; }
    }
}
