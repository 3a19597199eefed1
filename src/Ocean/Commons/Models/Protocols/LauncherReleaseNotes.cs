/*
 * Launcher release notes, which carry only the release date string.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class LauncherReleaseNotes
    {
        public string release_date { get; set; }
    }
}
