/*
 * Base for pipe requests that carry a LauncherAction; SendLauncherAction copies launcher_action
 * into the message envelope.
 */
using Ocean.Commons.Defines;

namespace Ocean.Commons.NamedPipe.Models
{
    public class LauncherActionBaseModel
    {
        public LauncherAction launcher_action { get; set; }
    }
}
