/*
 * Named-pipe uninstall request with an uninstall-command completion flag.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class ContentUninstallRequestModel
    {
        public string cuid { get; set; }
        public bool isUninstallCommandCompleted { get; set; }
    }
}
