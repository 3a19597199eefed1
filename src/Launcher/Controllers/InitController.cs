/*
 * Runs at launcher start-up. Index checks whether the BridgeService process is running and, if it
 * is not, starts the service before rendering the init view. IsServiceProcessStarting finds the
 * service by comparing each process's executable file name, ignoring case, with the service name
 * plus .exe.
 */
using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using Ocean.Commons.Client;
using Ocean.Commons.Defines;
using Ocean.Commons.NamedPipe;
using Ocean.Launcher.Libraries;
using Ocean.Launcher.Libraries.Helper;
using Ocean.Launcher.Resources;
using Ocean.Launcher.ViewModels;

using Ocean.Launcher.Views;
using Ocean.Commons.Models;
using System.Diagnostics;
using System.IO;

namespace Launcher.Controllers
{
    public class InitController : OceanController<InitController>
    {
        /// <summary>
        /// Passes null in the position where other controllers pass the social data helper.
        /// </summary>
        public InitController(IStringLocalizer<SharedResource> localizer, IUserSettingDataHelper usHelper, IWindowControlHelper wHelper, IProtocolRequester pReq, ILogger<InitController>logger, IBridgeServiceCommunicator pipe, IAppHelper appHelper)
            : base(localizer, usHelper, wHelper, pReq, pipe, logger, null, appHelper)
        {
            _logger            = logger;
        }

        public async Task<IActionResult> Index()
        {
            // BridgeServiceのスタートアップ処理
            if (!IsServiceProcessStarting())
            {
                try
                {
                    var result = await ServiceControllerUtil.StartAsync(AppDefine.BridgeServiceName);
                    // A result of 0 is logged as success. Other values are only logged, and the
                    // view renders either way.
                    _logger.LogInformation($"[service_start] success={result == 0}");
                }
                catch(Exception ex)
                {
                    // Launcher頑張ってStartを呼びだしたけど失敗したとき
                    OutputErrorException("service_start", ex, true);
                }
            }

            // View表示時の前段で実施したい処理が書けるところ
            var model = new InitModel();
            return View(model);
        }

        /// <summary>
        /// Returns true on the first process whose main module file name matches. Returns false
        /// when none match, or when enumerating the processes throws, in which case the error is
        /// logged.
        /// </summary>
        private bool IsServiceProcessStarting()
        {
            var isActive = false;

            try
            {
                var background = AppDefine.BridgeServiceName + ".exe";
                background = background.ToLower();

                foreach (Process exe in Process.GetProcesses())
                {
                    // Each process object holds a handle; it is released at the end of its turn.
                    using var process = exe;
                    string   launcherPath;

                    try
                    {
                        // MainModule can throw for processes that cannot be inspected or have
                        // exited. Those processes are skipped instead of ending the search.
                        launcherPath = exe.MainModule.FileName;
                    }
                    catch(Exception)
                    {
                        launcherPath = "";
                        continue;
                    }

                    if (0 < launcherPath.Length)
                    {
                        launcherPath = Path.GetFileName(launcherPath);

                        // Both sides are lowercased, so a file name that differs only in case
                        // still matches.
                        if (background.Equals(launcherPath.ToLower()))
                        {
                            return true;
                        }
                    }
                }

                return false;

            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "[IsServiceProcessStarting Error]");
            }

            return isActive;
        }
    }

}
