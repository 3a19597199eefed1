/*
 * Serves the social screen and the chat terms page. Index renders the account data from the shared
 * helper with the caller's param in ViewBag, and Terms renders its view with no model.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using Ocean.Launcher.Libraries.Helper;
using Ocean.Launcher.Resources;

namespace Launcher.Controllers
{
    /// <summary>
    /// ソーシャル画面とチャット利用規約
    /// </summary>
    public class SocialController : OceanController<SocialController>
    {
        public SocialController(IStringLocalizer<SharedResource> localizer, IUserSettingDataHelper usHelper, IWindowControlHelper wHelper, ILogger<SocialController> logger, IAppHelper appHelper)
            : base(localizer, usHelper, wHelper, logger, appHelper)
        {
            _logger = logger;
        }

        /// <summary>
        /// param "1": friend-code search.
        /// </summary>
        public IActionResult Index(string param)
        {
            ViewBag.param = param;
            // The param only reaches the view, so the model is the same account data whatever its
            // value.
            return View(_userSettingDataHelper.GetAccountData());
        }

        public IActionResult Terms()
        {
            return View();
        }
    }
}
