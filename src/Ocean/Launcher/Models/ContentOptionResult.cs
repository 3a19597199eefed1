/*
 * Result pairing a content's cuid with its InstallationInfo options.
 */
using Ocean.Commons.NamedPipe.Models;

namespace Ocean.Launcher.Models
{
    public class ContentOptionResult
    {
        public string cuid { get; set; }
        public InstallationInfo options { get; set; }
    }
}
