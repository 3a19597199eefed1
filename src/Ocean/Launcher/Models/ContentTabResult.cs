/*
 * Result carrying a content's tab response together with its InstallationInfo options.
 */
using Ocean.Commons.Models.Protocols;
using Ocean.Commons.NamedPipe.Models;

namespace Ocean.Launcher.Models
{
    public class ContentTabResult
    {
        public ContentTabResponseModel content_tab { get; set; }
        public InstallationInfo options { get; set; }
    }
}
