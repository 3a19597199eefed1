/*
 * Serves a content's terms page. It looks the content up by cuid in the shared user-setting helper
 * and renders the "Content" view, or answers 400 when the helper returns no content.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using Ocean.Launcher.Libraries.Helper;
using Ocean.Launcher.Resources;

namespace Launcher.Controllers
{
    /// <summary>
    /// コンテンツの利用規約 (Terms window)
    /// </summary>
    public class TermsController : OceanController<TermsController>
    {
        public TermsController(IStringLocalizer<SharedResource> localizer, IUserSettingDataHelper usHelper, IWindowControlHelper wHelper, ILogger<TermsController> logger, IAppHelper appHelper)
            : base(localizer, usHelper, wHelper, logger, appHelper)
        {
            _logger = logger;
        }

        /// <summary>
        /// The terms of a content; its agree button sends bs_change_setting terms_agree.
        /// </summary>
        [ActionName("Content")]
        public IActionResult ContentTerms(string cuid)
        {
            var c_info = _userSettingDataHelper.GetContentInfo(cuid);
            if (c_info == null)
            {
                // Answers HTTP 400 with no body rather than rendering the view with a null model.
                return BadRequest();
            }
            // The view name is given explicitly because the method is named ContentTerms, while
            // ActionName routes it as Content.
            return View("Content", c_info);
        }
    }
}
