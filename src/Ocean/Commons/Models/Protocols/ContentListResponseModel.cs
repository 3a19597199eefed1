/*
 * Content list reply with the PC and browser content lists, plus optional launcher release notes.
 */
using System.Collections.Generic;

namespace Ocean.Commons.Models.Protocols
{
    public class ContentListResponseModel
    {
        public List<ContentInfo> pc_contents { get; set; }
        public List<ContentInfo> browser_contents { get; set; }
        public LauncherReleaseNotes launcher_releasenotes { get; set; }
    }
}
