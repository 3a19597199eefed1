/*
 * Named-pipe notice that a content login completed, with the cuid, a code, start parameters and an
 * install-command completion flag.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class ContentLoginCcompletedRequestModel
    {
        public string cuid { get; set; }
        public string code { get; set; }
        public string start_params { get; set; }
        public bool isInstallCommandCcompleted { get; set; }
    }
}
