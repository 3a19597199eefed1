/*
 * Serves the install window for one content item and handles its UI events. Index records the
 * content id, binds the event handlers and renders a model built from the stored content info. The
 * get_display_volume and select_directory handlers both end in SendUpdateDisplay, which replies to
 * the install window with a folder and its free disk space; get_display_volume first sends a
 * content-size request to the bridge service. The install_start handler refuses a target folder
 * that already exists. Otherwise it asks for confirmation and, on OK, starts the install over the
 * pipe on a background task while the main window is told to show a waiting state. The install
 * window is closed only after the pipe call for the install returns.
 */
using System;
using System.Threading.Tasks;
using Launcher.Controllers;
using Microsoft.AspNetCore.Mvc;
using ElectronNET.API;
using ElectronNET.API.Entities;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Ocean.Commons;
using Ocean.Commons.Client;
using Ocean.Commons.Defines;
using Ocean.Commons.NamedPipe.Models;
using NLog;
using Ocean.Launcher.Libraries;
using Ocean.Launcher.Libraries.Helper;
using Ocean.Launcher.Models;
using Ocean.Launcher.Resources;
using Ocean.Launcher.ViewModels;
using Microsoft.AspNetCore.Http;

namespace Launcher.Controllers
{
    public class InstallController : OceanController<InstallController>
    {

        /// <summary>
        /// Passes null where the base constructor takes social data, since this controller is built
        /// without an ISocialDataHelper.
        /// </summary>
        public InstallController(IStringLocalizer<SharedResource> localizer, IUserSettingDataHelper usHelper, IWindowControlHelper wcHelper, IProtocolRequester pReq, ILogger<InstallController> logger, IBridgeServiceCommunicator pipe, IAppHelper appHelper)
            : base(localizer, usHelper, wcHelper, pReq, pipe, logger, null, appHelper)
        {
            _logger = logger;
        }

        // The content of the window that Index last served; the volume event asks its size.
        private string _cuid;

        /// <summary>
        /// Handlers are bound before the view is returned, and _cuid is set here because the
        /// get_display_volume handler passes _cuid to the size query instead of taking an id from
        /// its event arguments.
        /// </summary>
        public IActionResult Index(string cuid)
        {
            ElectronEventBind();
            _cuid = cuid;

            // The content info supplies the title, image, shortcut flag and header font colour;
            // its install_dir_name is only checked later, in install_start.
            var c_info = _userSettingDataHelper.GetContentInfo(cuid);

            var model = new InstallIndexModel()
            {
                cuid = cuid,
                game_title = c_info.name,
                default_language = LanguageDefine.ja,
                image_url = c_info.install_img_url,
                background_color = LauncherDefaultColor.BackgroundColor,
                font_color = LauncherDefaultColor.FontColor,
                headerClass = "tp_header",
                isModal = true,
                create_shortcut = c_info.is_create_shortcut,
                HeaderBackGroundColor = "transparent",
                HeaderFontColor = c_info.font_color
            };

            // Set after construction because the default folder comes from the model's own
            // GetDefaultInstallDir, not from the content info.
            model.install_dir = model.GetDefaultInstallDir();

            return View(model);
        }


        /// <summary>
        /// Registers three handlers on the UI event channel; each wraps its body in a try/catch
        /// that reports failures through OutputErrorException instead of letting them leave the
        /// handler.
        /// </summary>
        private void ElectronEventBind()
        {
            //メモリー空き容量を表示
            OnUiEvent("get_display_volume", async (args) => {
                try
                {
                    string directory = (string)args;
                    // A blank folder ends the event with no reply sent.
                    if (string.IsNullOrWhiteSpace(directory)) return;

                    await UpdateDisplayVolume(directory);
                }
                catch (Exception e)
                {
                    OutputErrorException("get_display_volume", e, true);
                }
            });

            //フォルダ選択ダイアログ
            OnUiEvent("select_directory", async (args) =>
            {
                try
                {
                    // The folder dialog needs the install window as its parent; without it the
                    // event is only logged.
                    var window = _windowControlHelper.GetWindow(WindowType.Install);
                    if(window == null) {
                        _logger.LogError("[select_directory Error] Not exist window.");
                        return;
                    }

                    // A blank argument opens the dialog at ".", the current directory.
                    var default_directory = string.IsNullOrWhiteSpace((string)args) ? "." : (string)args;

                    var message = await _windowControlHelper.ShowSelectDirctoryWindow(window, default_directory);
                    // A blank result sends nothing back; otherwise the chosen folder gets the same
                    // reply as a volume query.
                    if (string.IsNullOrWhiteSpace(message))  return;

                    SendUpdateDisplay(message);
                }
                catch (Exception e)
                {
                    OutputErrorException("select_directory", e, true);
                }
            });

            OnUiEvent("install_start", async (args) =>
            {
                try
                {
                    // The event payload is the JSON of a ContentInstallRequestModel; its cuid and
                    // install_dir drive the checks below, and the whole model is later passed to
                    // the bridge service as it is.
                    var model = JsonUtility.DeserializeFromJsonString<ContentInstallRequestModel>((string)args);
                    var c_info = _userSettingDataHelper.GetContentInfo(model.cuid);

                    // Unknown content ends the event silently, with no dialog.
                    if (c_info == null) return;

                    // The install is refused when the chosen parent folder already holds a folder
                    // named by the content's install_dir_name; only an alert is shown then.
                    if (_appHelper.CheckExistsDir(model.install_dir, c_info.install_dir_name))
                    {
                        //対象ディレクトリ存在チェック
                        var dialoginfo_alert = new DialogDisplayInfo
                        {
                            title = _localizer.GetString("c_confirm"),
                            message = string.Format(_localizer.GetString("e_error_content_directory_exists"), c_info.install_dir_name),
                            type = DialogType.Alert,
                            level = DialogLevel.Error,
                            parent = WindowType.Install
                        };
                        // The alert's callback does nothing, so after it the install window stays
                        // open for another choice.
                        await _windowControlHelper.ShowDialog(dialoginfo_alert, (Ocean.Launcher.Models.DialogButtonSelect select) =>
                        {
                            return;
                        }, true);
                    }
                    else
                    {
                        //インストール確認ダイアログ
                        var dialoginfo = new DialogDisplayInfo
                        {
                            title = _localizer.GetString("c_confirm"),
                            message = string.Format(_localizer.GetString("c_install_start_confirm"), c_info.name),
                            type = DialogType.Confirm,
                            level = DialogLevel.Info,
                            parent = WindowType.Install
                        };
                        await _windowControlHelper.ShowDialog(dialoginfo, (Ocean.Launcher.Models.DialogButtonSelect select) =>
                        {
                            // Any button other than OK ends here with nothing sent; on OK the
                            // install runs on a separate task, so this callback returns without
                            // waiting for the pipe call.
                            if (select != DialogButtonSelect.ok) return;

                            //pipeを切断するとインストールできないので切断しない
                            Task.Run(() => BsInsContentInstall(model));

                            //メインウィンドウ側を待機モードにするメッセージを送る
                            var main = _windowControlHelper.GetWindow(WindowType.Main);

                            // If the main window is gone the install still proceeds; only the
                            // waiting-state message is skipped.
                            if (main != null)
                            {
                                // The message carries the l_dl_wait caption, is_waiting set and
                                // the InstallDownloading state, keyed by the request's cuid.
                                var state_model = new ContentStateResultModel()
                                {
                                    cuid = model.cuid,
                                    caption = _localizer.GetString("l_dl_wait"),
                                    is_waiting = true,
                                    content_state = ContentState.InstallDownloading
                                };

                                Electron.IpcMain.Send(main, "content_install_start", JsonUtility.ToJson(state_model));
                            }
                        }, true);
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including bad JSON in the payload, is logged and then shown as
                    // a generic error alert on the install window.
                    OutputErrorException("install_start", e, true);
                    await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                    {
                        title = _localizer.GetString("e_error_title"),
                        message = _localizer.GetString("e_error_code_Error"),
                        type = DialogType.Alert,
                        level = DialogLevel.Error,
                        parent = WindowType.Install
                    },
                    (Ocean.Launcher.Models.DialogButtonSelect select) =>
                    {
                        return;
                    }, true);
                }
            });

        }

        /// <summary>
        /// Queries the window's content size through the pipe, then refreshes the display with the
        /// folder. The refresh runs even if the query failed, because BsGetContentSize handles its
        /// own exceptions.
        /// </summary>
        private async Task UpdateDisplayVolume(string directory)
        {
            await BsGetContentSize(_cuid);
            SendUpdateDisplay(directory);
            return;
        }

        /// <summary>
        /// Builds the select-directory-reply for both the volume query and the folder dialog; a
        /// missing install window is only logged.
        /// </summary>
        private void SendUpdateDisplay(string directory = null)
        {
            try
            {
                var window = _windowControlHelper.GetWindow(WindowType.Install);
                if (window == null)
                {
                    _logger.LogError("[SendUpdateDisplay Error] Not exist window.");
                    return;
                }

                string diskVolume = null;
                // The free-space lookup has its own try so that a failure still sends a reply,
                // with drive_volume left null.
                try
                {
                    diskVolume = WinEnvironmentalInformation.GetSystemDriveAvailableFreeSpace(directory);
                    _logger.LogDebug("diskVolume " + directory + " => " + diskVolume);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "[Disk Valume Error]");
                }


                var model = new SelectDirectoryInfo()
                {
                    directory = directory,
                    drive_volume = diskVolume,
                };
                // The reply is the JSON of SelectDirectoryInfo; directory is null when the method
                // is called with its default.
                Electron.IpcMain.Send(window, "select-directory-reply", JsonUtility.ToJson(model));


            }
            catch (Exception e)
            {
                _logger.LogError(e, "[Disk Valume Error]");
                return;
            }
        }


        #region BridgeService通信

        /// <summary>
        /// コンテンツサイズ取得
        /// </summary>
        public async Task BsGetContentSize(string cuid)
        {
            _logger.LogDebug("[BridgeService] BsGetContentSize start ----------------------------------------");

            try
            {
                var requestModel = new GetContentInstallInfoRequestModel()
                {
                    cuid = cuid
                };
                // The response is awaited but not read here; this call only issues the
                // content-info request for the given cuid.
                await _pipe.SendLauncherAction<GetContentInstallInfoRequestModel, LauncherActionResponseModel>(requestModel);

            }
            catch (BsException e)
            {
                // Bridge-service errors go to the shared BsException check, whose result is not
                // used here.
                await CommonCheckBsExceptionAsync(e);
            }
            catch (Exception e)
            {
                OutputErrorException("BridgeService(BsGetContentSize)", e, true);
            }
            finally
            {
                _logger.LogDebug("[BridgeService] BsGetContentSize end ----------------------------------------");
            }
        }

        /// <summary>
        /// コンテンツインストール
        /// </summary>
        public async void BsInsContentInstall(ContentInstallRequestModel model)
        {
            // Being async void, this method cannot be awaited; its caller starts it on a task, and
            // both catches below keep its exceptions inside.
            _logger.LogDebug("[BridgeService] ContentInstall start ----------------------------------------");
            try
            {
                // The request model from install_start is passed on as it is; the install window
                // is closed only after this returns, so on an exception the window stays open.
                await _pipe.SendLauncherAction<ContentInstallRequestModel, LauncherActionResponseModel>(model);

                //インストールを開始したウィンドウを閉じる
                await _windowControlHelper.CloseWindow(WindowType.Install);
            }
            catch (BsException e)
            {
                await CommonCheckBsExceptionAsync(e);
            }
            catch (Exception e)
            {
                OutputErrorException("BridgeService(ContentInstall)", e, true);
            }
            // Runs after either catch as well, since neither rethrows.
            _logger.LogDebug("[BridgeService] ContentInstall end ----------------------------------------");
        }
        #endregion

    }
}
