/*
 * Pipe result payload that pairs a cuid with that content's install directory name.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class GetContentInstallInfoResultModel
    {
        public string cuid { get; set; }
        public string install_dir_name { get; set; }
    }
}
