/*
 * Serves the release-notes screen. Index takes the launcher release notes from the singleton
 * user-setting helper and renders the default Index view with them as the model.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using Ocean.Launcher.Libraries.Helper;
using Ocean.Launcher.Resources;

namespace Launcher.Controllers
{
    /// <summary>
    /// リリースノート画面
    /// </summary>
    public class ReleaseNotesController : OceanController<ReleaseNotesController>
    {
        public ReleaseNotesController(IStringLocalizer<SharedResource> localizer, IUserSettingDataHelper usHelper, IWindowControlHelper wHelper, ILogger<ReleaseNotesController> logger, IAppHelper appHelper)
            : base(localizer, usHelper, wHelper, logger, appHelper)
        {
            _logger = logger;
        }

        public IActionResult Index()
        {
            // No route values are read, so the model depends only on the helper's current state.
            return View(_userSettingDataHelper.GetLauncherReleaseNotes());
        }
    }
}
