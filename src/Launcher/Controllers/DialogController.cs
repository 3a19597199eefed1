/*
 * Renders the pending dialog. Index takes the dialog data held by the window control helper and
 * picks a view according to the dialog's type.
 */
using System;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using Ocean.Commons.Models;
using Ocean.Commons.NamedPipe.Models;
using Ocean.Launcher.Libraries.Helper;
using Ocean.Launcher.Models;
using Ocean.Launcher.Resources;

namespace Launcher.Controllers
{
    public class DialogController : OceanController<DialogController>
    {
        public DialogController(IStringLocalizer<SharedResource> localizer, IUserSettingDataHelper usHelper, IWindowControlHelper wcHelper, ILogger<DialogController> logger, IAppHelper appHelper)
            : base(localizer, usHelper, wcHelper, logger, appHelper)
        {
            _logger = logger;
        }

        public IActionResult Index()
        {
            DialogModel model = _windowControlHelper.GetDialogData();

            // Types other than directory select, the two social types and maintenance use this
            // generic view. The same model is passed to whichever view is chosen.
            string target_view = "/Views/Dialog/Index.cshtml";
            if (model.displayInfo.type == DialogType.DirectorySelect)
            {
                target_view = "/Views/Dialog/Directory.cshtml";
            }
            else if (model.displayInfo.type == DialogType.SocialDelete || model.displayInfo.type == DialogType.SocialInfo)
            {
                target_view = "/Views/Dialog/Social.cshtml";
            }
            else if(model.displayInfo.type == DialogType.Maintenance) // コンテントのメンテナンス通知
            {
                target_view = "/Views/Dialog/ContentMaintenance.cshtml";
            }

            return View(target_view, model);
        }
    }
}
