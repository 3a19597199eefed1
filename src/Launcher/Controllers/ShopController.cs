/*
 * Serves the shop screen. Index renders the default view with the shop info taken from the
 * singleton user-setting helper.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using Ocean.Launcher.Libraries.Helper;
using Ocean.Launcher.Resources;

namespace Launcher.Controllers
{
    /// <summary>
    /// ショップ画面
    /// </summary>
    public class ShopController : OceanController<ShopController>
    {
        public ShopController(IStringLocalizer<SharedResource> localizer, IUserSettingDataHelper usHelper, IWindowControlHelper wHelper, ILogger<ShopController> logger, IAppHelper appHelper)
            : base(localizer, usHelper, wHelper, logger, appHelper)
        {
            _logger = logger;
        }

        public IActionResult Index()
        {
            // The view receives whatever GetShopInfo returns, null included, because nothing is
            // checked here.
            return View(_userSettingDataHelper.GetShopInfo());
        }
    }
}
