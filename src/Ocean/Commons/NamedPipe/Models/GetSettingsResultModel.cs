/*
 * Pipe result payload that wraps the list of per-content installation entries.
 */
using System.Collections.Generic;

namespace Ocean.Commons.NamedPipe.Models
{
    public class GetSettingsResultModel
    {
        public List<InstallationInfo> options { get; set; }
    }
}
