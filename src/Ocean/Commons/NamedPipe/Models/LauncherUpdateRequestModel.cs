/*
 * Launcher update request whose constructor presets the action to LauncherUpdate, so callers only
 * fill in the launcher flag, the force flag and the list of contents.
 */
using System.Collections.Generic;
using Ocean.Commons.Defines;

namespace Ocean.Commons.NamedPipe.Models
{
    public class LauncherUpdateRequestModel : LauncherActionBaseModel
    {
        public bool isLauncherUpdate { get; set; }
        public bool isForceUpdate { get; set; }
        public List<string> contents { get; set; }

        public LauncherUpdateRequestModel()
        {
            launcher_action = LauncherAction.LauncherUpdate;
        }
    }
}
