/*
 * Serves the achievement screen. Index renders the default view with the achievement info held by
 * the shared user-setting helper, and passes the caller's param to the view through ViewBag.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using Ocean.Launcher.Libraries.Helper;
using Ocean.Launcher.Resources;

namespace Launcher.Controllers
{
    /// <summary>
    /// 実績画面
    /// </summary>
    public class AchievementController : OceanController<AchievementController>
    {
        public AchievementController(IStringLocalizer<SharedResource> localizer, IUserSettingDataHelper usHelper, IWindowControlHelper wHelper, ILogger<AchievementController> logger, IAppHelper appHelper)
            : base(localizer, usHelper, wHelper, logger, appHelper)
        {
            _logger = logger;
        }

        public IActionResult Index(string param)
        {
            // This is null when neither the route nor the query has a param, and the view receives
            // it unchanged.
            ViewBag.param = param;
            return View(_userSettingDataHelper.GetAchievementInfo());
        }
    }
}
