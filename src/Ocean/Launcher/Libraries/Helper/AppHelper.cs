/*
 * Coordinates launcher-wide state and reactions to server, bridge-service and user events, and
 * shows the resulting dialogs. It keeps an AppStatus plus flags for quitting, bridge access,
 * social maintenance and tray startup. Errors from the API and the bridge service pass through
 * CommonCheckApiException and CommonCheckBsExceptionAsync, which send them to maintenance, update,
 * fraud, session or disconnect handlers. Most of those handlers share the _appBeforeQuit guard, so
 * only the first of several competing close/quit dialogs is shown. BridgeServiceAction dispatches
 * messages pushed by the bridge service, and logout, cache clearing, process start and quit flows
 * work through the injected window, setting, signal and protocol helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using ElectronNET.API;
using ElectronNET.API.Entities;
using Ocean.Launcher.Libraries.Client;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Toolkit.Uwp.Notifications;
using Nito.AsyncEx;
using Ocean.Commons;
using Ocean.Commons.Client;
using Ocean.Commons.Defines;
using Ocean.Commons.Models.Protocols;
using Ocean.Commons.NamedPipe.Models;
using Ocean.Launcher.Models;
using Ocean.Launcher.ViewModels;
using Ocean.Launcher.Views;

namespace Ocean.Launcher.Libraries.Helper
{
    public class AppHelper : IAppHelper
    {
        private readonly ILogger<IAppHelper> _logger;

        /// <summary>
        /// Bound once in the constructor to the culture read from user settings, so every string
        /// this instance produces uses that culture.
        /// </summary>
        private readonly IStringLocalizer _localizer;
        private readonly IBridgeServiceCommunicator _bridgeService;
        private readonly IUserSettingDataHelper _userSettingDataHelper;
        private readonly IWindowControlHelper _windowControlHelper;
        private readonly ISocialDataHelper _socialDataHelper;
        private readonly ISignalControlHelper _signalControlHelper;
        private readonly IProtocolRequester _protocolRequester;
        /// <summary>
        /// Set when the bridge service is treated as unreachable. While true,
        /// BridgeServiceDisconnected returns without a dialog, and a Yes in AppQuitDialogConfirm
        /// restarts the service instead of sending Quit through it.
        /// </summary>
        private bool _stopBrigeServiceAccess;
        /// <summary>
        /// Guard set by the close, quit, update and maintenance dialog methods; while true those
        /// methods return at once. Only a Yes in the maintenance or root-close dialogs clears it
        /// again.
        /// </summary>
        private bool _appBeforeQuit;
        /// <summary>
        /// Current launcher mode. MaintenanceMode ignores TrayOnly and None, and SendUpdateLauncher
        /// ignores repeat calls while it is Update.
        /// </summary>
        private AppStatus _appStatus;
        /// <summary>
        /// Last social maintenance state received; comparing against it lets SocialMaintenance show
        /// its dialog only on a change from off to on.
        /// </summary>
        private bool _socialMaintenance;
        /// <summary>
        /// Callback registered through SetStartupTray and run by StartupTray; null until
        /// registered.
        /// </summary>
        private Action _startupTray;
        /// <summary>
        /// True when the launcher runs in tray-startup mode. Error handlers then close only the
        /// root window and keep the tray, and QuitApp asks the bridge service before quitting.
        /// </summary>
        private bool _isStartupTray;

        /// <summary>
        /// Receives the helpers through injection and hooks Electron's BeforeQuit so window and
        /// signal cleanup runs whenever the app quits.
        /// </summary>
        public AppHelper(
            ILogger<IAppHelper> logger,
            IStringLocalizer<Resources.SharedResource> localizer,
            IBridgeServiceCommunicator bridgeService,
            IUserSettingDataHelper userSettingDataHelper,
            IWindowControlHelper windowControlHelper,
            ISignalControlHelper signalControlHelper,
            ISocialDataHelper socialDataHelper,
            IProtocolRequester protocolRequester)
        {
            _logger = logger;
            _userSettingDataHelper = userSettingDataHelper;
            _windowControlHelper = windowControlHelper;
            _localizer = localizer.WithCulture(_userSettingDataHelper.GetCultureInfo());
            _bridgeService = bridgeService;
            _socialDataHelper = socialDataHelper;
            _signalControlHelper = signalControlHelper;
            _protocolRequester = protocolRequester;

            // The cleanup runs on a thread-pool thread and is awaited inside the event handler.
            Electron.App.BeforeQuit += async (args) =>
            {
                await Task.Run(() =>
                {
                    AppBeforeQuit();
                });
            };
        }

        /// <summary>
        /// Lets the window helper react to the quit first, then closes all signal hub connections.
        /// </summary>
        public void AppBeforeQuit()
        {
            _windowControlHelper.AppBeforeQuit();
            _signalControlHelper.DisconnectAll();
        }



        /// <summary>
        /// Sets status to Update before asking, so it stays Update even when the dialog is
        /// suppressed by an earlier quit dialog. After this, SendUpdateLauncher does nothing.
        /// </summary>
        private async Task UpdateLauncher(AppVersionInfo appVersionInfo)
        {
            _logger.LogDebug("[Update Launcher]");

            _appStatus = AppStatus.Update;
            var app_name = _localizer.GetString("app_name");
            await AppUpdateDialogConfirm(_localizer.GetString("c_confirm"), _localizer.GetString("c_launcher_update_alert", app_name));
        }

        /// <summary>
        /// Runs only once per Update phase. The first call switches status and passes contents to
        /// the window helper's update mode; later calls return while status is still Update.
        /// </summary>
        public async Task SendUpdateLauncher(string contents)
        {
            _logger.LogDebug("[Update Launcher] => " + contents);

            if (_appStatus == AppStatus.Update)
            {
                return;
            }
            _appStatus = AppStatus.Update;
            await _windowControlHelper.LauncherUpdateMode(contents);
        }

        /// <summary>
        /// Marks the app as Error. In tray-startup mode only the root window closes and the tray
        /// stays; otherwise the quit dialog ends the app.
        /// </summary>
        public async Task FraudAccess()
        {
            _logger.LogDebug("[Error] FraudAccess");

            _appStatus = AppStatus.Error;
            var app_name = _localizer.GetString("app_name");
            if (_isStartupTray)
            {

                await RootWindoCloseDialogConfirm(_localizer.GetString("e_error_title"), _localizer.GetString("c_fraud_access_confirm", app_name));
            }
            else
            {
                await AppQuitDialogConfirm(_localizer.GetString("e_error_title"), _localizer.GetString("c_fraud_access_confirm", app_name), LauncherAction.Quit);
            }
        }
        /// <summary>
        /// Silent while access is already stopped or the window helper reports polling paused. The
        /// flag is set before the dialog, so repeated disconnect reports produce one dialog. It
        /// also makes the quit dialog restart the service on Yes.
        /// </summary>
        public async Task BridgeServiceDisconnected()
        {
            if (_stopBrigeServiceAccess || _windowControlHelper.IsPolingPause())
            {
                return;
            }
            _logger.LogDebug("[Error] BridgeServiceDisconnected");

            _stopBrigeServiceAccess = true;
            var app_name = _localizer.GetString("app_name");
            await AppQuitDialogConfirm(_localizer.GetString("e_error_title"), _localizer.GetString("c_bridge_service_disconnected_confirm", app_name), LauncherAction.Quit);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and see it return at its first await. It
        /// is ignored while a quit is pending, in tray-only mode or in None status. It also sets
        /// _appBeforeQuit, so other confirm dialogs stay hidden until the user answers.
        /// </summary>
        public async void MaintenanceMode(string title, string message)
        {
            _logger.LogDebug($"[MaintenanceMode] _appBeforeQuit={_appBeforeQuit} _appStatus={_appStatus}");

            if (_appBeforeQuit || _appStatus == AppStatus.TrayOnly || _appStatus == AppStatus.None)
            {
                return;
            }
            _appStatus = AppStatus.Maintenance;
            _appBeforeQuit = true;
            // アプリ閉じる
            _windowControlHelper.RootWindowClose();
            // A null, empty or whitespace title or message from the server falls back to the
            // localized default texts.
            if (string.IsNullOrWhiteSpace(title))
            {
                title = _localizer.GetString("e_error_title_Maintenance");
            }
            if (string.IsNullOrWhiteSpace(message))
            {
                message = _localizer.GetString("e_error_code_Maintenance");
            }
            await _windowControlHelper.ShowDialog(new DialogDisplayInfo
            {
                title = title,
                message = message,
                type = DialogType.Maintenance,
                level = DialogLevel.Info,
                appQuit = !_isStartupTray,
            }, (DialogButtonSelect select) =>
            {
                // Yes returns the launcher to tray-only mode and clears the guard, so later
                // dialogs can show again; other answers leave the guard set.
                if (select == DialogButtonSelect.Yes)
                {
                    _appStatus = AppStatus.TrayOnly;
                    _appBeforeQuit = false;
                }
            }, true);
        }

        /// <summary>
        /// True means the caller may carry on, and false means the error was handled here by a
        /// dialog or mode change. 200 passes, 503 enters maintenance, and 400 is split by error
        /// code. Every other status ends in FraudAccess.
        /// </summary>
        public async Task<bool> CommonCheckApiException(ApiException ae)
        {
            if (HttpStatusCode.OK == ae.StatusCode)
            {
                return true;
            }
            else if (HttpStatusCode.ServiceUnavailable == ae.StatusCode)
            {
                // 503
                MaintenanceMode(ae.MaintenanceInfo?.Title, ae.MaintenanceInfo?.Message);
                // MaintenanceMode is not awaitable, so false returns while its dialog may still be
                // opening. A null MaintenanceInfo gives null texts, which fall back to the
                // defaults.
                return false;
            }
            else if (HttpStatusCode.BadRequest == ae.StatusCode)
            {
                //400
                if (ErrorCode.NotPlayableVersion == ae.ErrorCode)
                {
                    // 起動中バージョンは起動できない
                    await UpdateLauncher(ae.AppVersionInfo);
                    return false;
                }
                else if (ErrorCode.SocialMaintenance == ae.ErrorCode)
                {
                    // ソーシャル機能メンテ
                    await SocialMaintenance(true);
                    return false;
                }
                else if (ErrorCode.InvalidContentGroupKey == ae.ErrorCode || ErrorCode.NoValidContent == ae.ErrorCode)
                {
                    await NoValidContent();
                    return false;
                }
                else if (ErrorCode.FraudAccess == ae.ErrorCode)
                {
                    await FraudAccess();
                    return false;
                }
                else if (ErrorCode.InvalidSession == ae.ErrorCode)
                {
                    await InvalidSession();
                    return false;
                }
                // A 400 with an error code not listed above passes through as true, leaving the
                // caller to handle it.
                return true;
            }
            else
            {
                //500
                await FraudAccess();
                // Any status other than 200, 503 or 400 lands here; for example 401 or 500 both
                // trigger FraudAccess.
                return false;
            }
        }

        /// <summary>
        /// TimeOut is treated as a lost bridge connection and Maintenance as full maintenance with
        /// default texts. Every other bridge error code returns true, so the caller handles it.
        /// </summary>
        public async Task<bool> CommonCheckBsExceptionAsync(BsException bs)
        {
            if (BsErrorCode.TimeOut == bs.ErrorCode)
            {
                await BridgeServiceDisconnected();
                return false;
            }
            if (BsErrorCode.Maintenance == bs.ErrorCode)
            {
                MaintenanceMode(null, null);
                return false;
            }
            return true;
        }

        public string GetAppVersionStr()
        {
            Version version = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductVersion);
            return version?.ToString() ?? "";
        }

        /// <summary>
        /// Used in tray-startup mode. It closes the root window and shows an alert. Yes moves to
        /// tray-only and clears the guard; any other answer leaves _appBeforeQuit set, so later
        /// dialogs are suppressed.
        /// </summary>
        public async Task RootWindoCloseDialogConfirm(string title, string message)
        {

            if (_appBeforeQuit)
            {
                return;
            }
            _appBeforeQuit = true;

            // アプリ閉じる
            _windowControlHelper.RootWindowClose();
            await _windowControlHelper.ShowDialog(new DialogDisplayInfo
            {
                title = title,
                message = message,
                type = DialogType.Alert,
                level = DialogLevel.Info,
            }, (DialogButtonSelect select) =>
            {
                if (select == DialogButtonSelect.Yes)
                {
                    _appStatus = AppStatus.TrayOnly;
                    _appBeforeQuit = false;
                }
            }, true);
        }

        /// <summary>
        /// Sets the guard and Quiting status before closing the root window, so concurrent handlers
        /// back off. On Yes the bridge is told of the quit, or restarted when access is stopped;
        /// failures there are swallowed. Electron quit is requested after ShowDialog completes,
        /// whatever the selection.
        /// </summary>
        public async Task AppQuitDialogConfirm(string title, string message, LauncherAction launcherAction = LauncherAction.Quit)
        {
            if (_appBeforeQuit)
            {
                return;
            }
            _appBeforeQuit = true;
            _appStatus = AppStatus.Quiting;
            // アプリ閉じる
            _windowControlHelper.RootWindowClose();
            await _windowControlHelper.ShowDialog(new DialogDisplayInfo
            {
                title = title,
                message = message,
                type = DialogType.Alert,
                level = DialogLevel.Info,
            }, (DialogButtonSelect select) =>
            {
                if (select == DialogButtonSelect.Yes)
                {
                    try
                    {
                        if (_stopBrigeServiceAccess)
                        {
                            // BsからErrorが飛んできた場合はBSを再起動して終了する(ファンクション経由でGLの終了を伝えると無限ループになる可能性)
                            ServiceControllerUtil.Restart(AppDefine.BridgeServiceName);
                        }
                        else
                        {
                            // アプリの終了をブリッジに伝える
                            _bridgeService.SendLauncherActionSync(new LauncherActionBaseModel { launcher_action = launcherAction });
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }, false);
            Electron.App.Quit();
        }

        /// <summary>
        /// Unlike the quit and close variants, this leaves the root window open and does not change
        /// status. No branch clears the guard, so after this dialog every other guarded dialog
        /// stays suppressed.
        /// </summary>
        public async Task AppUpdateDialogConfirm(string title, string message)
        {
            if (_appBeforeQuit)
            {
                return;
            }
            _appBeforeQuit = true;
            // アプリ更新
            await _windowControlHelper.ShowDialog(new DialogDisplayInfo
            {
                title = title,
                message = message,
                type = DialogType.Alert,
                level = DialogLevel.Info,
                appQuit = true,
            }, (DialogButtonSelect select) =>
            {
                if (select == DialogButtonSelect.Yes)
                {
                    // ランチャー終了防止
                    _windowControlHelper.SetAppQuitPause(true);
                    // アップデート開始
                    _windowControlHelper.LauncherUpdateMode(null);
                }
            }, true);
        }

        /// <summary>
        /// Setting true silences BridgeServiceDisconnected and switches the quit dialog's Yes path
        /// to a service restart.
        /// </summary>
        public void SetBrigeServiceAccess(bool stop)
        {
            _stopBrigeServiceAccess = stop;
        }
        public bool IsStopBrigeServiceAccess()
        {
            return _stopBrigeServiceAccess;
        }

        public bool IsAppBeforeQuit()
        {
            return _appBeforeQuit;
        }
        /// <summary>
        /// Clears the login window's session cache when the server's clear date is newer than the
        /// one stored for the current Windows user, or when none is stored. An equal or older date
        /// only logs Unnecessary. Null, empty or whitespace input does nothing.
        /// </summary>
        public async Task CrearCache(string clearDateStr)
        {
            if (string.IsNullOrWhiteSpace(clearDateStr))
            {
                return;
            }

            string windowsUserName = Environment.UserName;
            var clearDate = TimeUtility.ParseDate(clearDateStr, false);
            var beforeClearDate = _userSettingDataHelper.GetCacheClearDate(windowsUserName);
            _logger.LogInformation($"[CrearCache] check windowsUserName =>{windowsUserName} clearDate => {clearDate} beforeClearDate => {beforeClearDate}");

            if (beforeClearDate == null || clearDate > beforeClearDate)
            {
                try
                {
                    var win = _windowControlHelper.GetWindow(WindowType.Login);
                    if (win != null)
                    {
                        _logger.LogDebug("[CrearCache Start] "+ TimeUtility.NowString("u") );

                        await win.WebContents.Session.ClearCacheAsync();

                        _logger.LogDebug("[CrearCache End  ] "+ TimeUtility.NowString("u"));

                        // 成功した場合設定を保存
                        var item = new UpdateSettingItem
                        {
                            target_name = "clear_cache_date",
                            target_key = windowsUserName,
                            target_value = clearDateStr
                        };
                        await _bridgeService.SendLauncherAction<UpdateSettingRequestModel, LauncherActionResponseModel>(new UpdateSettingRequestModel
                        {
                            update_list = new List<UpdateSettingItem> { item }
                        });
                    }
                    else
                    {
                        _logger.LogError("[Crear Cache Error] No login window");
                    }

                }
                catch (BsException be)
                {
                    // Bridge failures go through the common handler, which may show disconnect or
                    // maintenance dialogs; its result is not used here.
                    await CommonCheckBsExceptionAsync(be);
                }
                catch (Exception e)
                {
                    _logger.LogError("[Crear Cache Error] " + e.Message);
                    _logger.LogError(e.StackTrace ?? "");
                }
            }
            else
            {
                _logger.LogInformation("[CrearCache] Unnecessary => " + clearDateStr);
            }
        }
        /// <summary>
        /// Logs old and new status so mode changes can be traced.
        /// </summary>
        public void SetAppStatus(AppStatus appStatus)
        {
            _logger.LogInformation($"[SetAppStatus]  {_appStatus} => {appStatus}");
            _appStatus = appStatus;
        }
        public AppStatus GetAppStatus()
        {
            return _appStatus;
        }

        /// <summary>
        /// Clears social data, then account data, then the general hub callbacks, in that order. An
        /// exception in one step skips the rest and is only logged.
        /// </summary>
        public void ClearLoginData()
        {
            try
            {
                // SocialData消去
                _socialDataHelper.ClearSocialData();
                // アカウント情報・キャッシュ期限データ消去
                _userSettingDataHelper.ClearAccountData();
                // 全SignalRのコールバックイベントをクリア
                _signalControlHelper.ClearCallbackEvent(HubType.general);
            }
            catch (Exception e)
            {
                _logger.LogError("[ClearLoginData Error] " + e.Message);
                _logger.LogError(e.StackTrace);
            }
        }

        /// <summary>
        /// Shows the dialog only on an off-to-on change. For example, previous false with
        /// isMaintenance true shows it, and true followed by true does not. The call with
        /// dialogDisp false also covers storing the state at login. Social IPC is disabled for as
        /// long as maintenance is on.
        /// </summary>
        public async Task SocialMaintenance(bool isMaintenance)
        {
            // ソーシャルメンテダイアログ表示（dialogDisp=falseはログイン時に保存だけしたいとき用）
            var dialogDisp = !_socialMaintenance & isMaintenance;
            _socialMaintenance = isMaintenance;
            _socialDataHelper.SetEnableSocialIpc(!isMaintenance);

            // The dialog appears only when a social window was open and has been closed; without
            // one, only the flags change.
            if (isMaintenance && _windowControlHelper.ExistWindow(WindowType.Social))
            {
                //ソーシャルウィンドウが開いていたら閉じる
                await _windowControlHelper.CloseWindow(WindowType.Social);

                if (dialogDisp)
                {
                    //ソーシャル機能をご利用いただけません
                    await ShowSocailMaintenance();
                }
            }
        }

        /// <summary>
        /// Info dialog parented to the main window; the callback ignores the answer.
        /// </summary>
        private async Task ShowSocailMaintenance()
        {
            await _windowControlHelper.ShowDialog(new DialogDisplayInfo
            {
                title = _localizer.GetString("c_confirm"),
                message = _localizer.GetString("c_social_maintenance_confirm"),
                type = DialogType.Maintenance,
                level = DialogLevel.Info,
                parent = WindowType.Main,
            }, (DialogButtonSelect select) =>
            {
                // 何もしない
            }, true);
        }

        /// <summary>
        /// Social maintenance toggles only the social feature. Every other type enters
        /// MaintenanceMode with default texts.
        /// </summary>
        public async Task SignalSendMaintenance(MaintenanceType maintenanceType, bool isMaintenance)
        {
            if (maintenanceType == MaintenanceType.Social)
            {
                await SocialMaintenance(isMaintenance);
            }
            else
            {
                //統合メンテ
                MaintenanceMode(null, null);
            }
        }
        /// <summary>
        /// Dispatches bridge-service pushes. message is a localization key for Message and a JSON
        /// payload for the other actions, deserialized into the model for that action. Actions not
        /// listed fall through and do nothing.
        /// </summary>
        public void BridgeServiceAction(BsAction action, string message)
        {
            if (action == BsAction.Message)
            {
                // The message is passed as a resource key and translated in AlertAll, not shown
                // verbatim.
                AlertAll(message);
                return;
            }
            else if (BsAction.Maintenance == action)
            {
                var obj = JsonUtility.ToObj<MaintenanceInfo>(message);
                MaintenanceMode(obj.Title, obj.Message);
                return;
            }
            else if (BsAction.NotifyUpdateTotalSetting == action)
            {

                // A null deserialization result is skipped. The cuid may be blank, in which case
                // only total settings are refreshed.
                var obj = JsonUtility.ToObj<NotifyUpdateTotalSettingModel>(message);
                if (obj != null)
                {

                    NotifyUpdateTotalSetting(obj.cuid);
                }
                return;
            }
            else if (BsAction.ForceUpdateFinish == action)
            {
                // Here the message text is shown directly as the dialog body, then the quit flow
                // runs.
                AppQuitDialogConfirm(_localizer.GetString("c_confirm"), message, LauncherAction.Quit);
            }
            else if (BsAction.SetInstallDirectory == action)
            {
                var obj = JsonUtility.ToObj<GetContentInstallInfoResultModel>(message);
                _userSettingDataHelper.SetInstallDirectory(obj.cuid, obj.install_dir_name);
                return;
            }
            else if (BsAction.AppStart == action)
            {
                // The payload wraps a second JSON document in sendData that holds the executable
                // and arguments. A blank sendData stops here.
                var model = JsonUtility.ToObj<ContentsOperationErrorRequestModel>(message);
                if (string.IsNullOrWhiteSpace(model.sendData))
                {
                    return;
                }
                var command = JsonUtility.ToObj<SendAppStartRequest>(model.sendData);
                var isSuccess = ExeStart(command.exePath, command.arguments);
                _logger.LogInformation($"=== AppStart => {isSuccess} exePath => {command.exePath} arguments => {command.arguments}");
                // Only a successful start drops the launcher to tray-only, records the execution
                // through the API and queues the toast. A failed start leaves the windows
                // unchanged.
                if (isSuccess)
                {
                    _windowControlHelper.RootWindowClose();
                    SetAppStatus(AppStatus.TrayOnly);
                    // Not awaited, so the log request runs alongside the rest of this handler.
                    RequestContentExecuteLogSave(model.cuid, LanguageDefine.ja, model.isFromShortcut);


                    // ドキュメント警告対応代替処置
                    _windowControlHelper.ReserveSystemToast(_localizer.GetString("l_play_after_minimalize"), ToastKey.ContentStartLauncherMinimize);
                    return;
                }
            }
            else if (BsAction.SelfLauncherUpdate == action)
            {
                // 自身のアップデート
                var command = JsonUtility.ToObj<SendAppStartRequest>(message);
                // Quit is sent to the bridge and Electron quits whether or not the new process
                // started. The finally block keeps the quit even when the bridge call throws.
                var isSuccess = ExeStart(command.exePath, command.arguments);
                _logger.LogInformation($"=== AppStart => {isSuccess} exePath => {command.exePath} arguments => {command.arguments}");
                // 成功している場合は必ずアプリを終了する
                try
                {
                    _bridgeService.SendLauncherActionSync(new LauncherActionBaseModel { launcher_action = LauncherAction.Quit });
                }
                catch (Exception e)
                {
                }
                finally
                {
                    Electron.App.Quit();
                }
            }
            else if (BsAction.PlayCompletedClose == action)
            {
                // Same tray transition and toast as a successful AppStart, without starting a
                // process or logging execution.
                _windowControlHelper.RootWindowClose();
                SetAppStatus(AppStatus.TrayOnly);
                // ドキュメント警告対応代替処置
                _windowControlHelper.ReserveSystemToast(_localizer.GetString("l_play_after_minimalize"), ToastKey.ContentStartLauncherMinimize);
            }
            else if (BsAction.InstallCommandError == action)
            {
                // sendData is optional here. Without it, command stays null and the error handler
                // goes straight to its dialog.
                var model = JsonUtility.ToObj<ContentsOperationErrorRequestModel>(message);
                SendAppStartRequest command = null;
                if (!string.IsNullOrWhiteSpace(model.sendData))
                {
                    command = JsonUtility.ToObj<SendAppStartRequest>(model.sendData);
                }
                InstallCommandError(model.cuid, command);
                return;

            }
            else if (BsAction.UnInstallCommandError == action)
            {
                var model = JsonUtility.ToObj<ContentsOperationErrorRequestModel>(message);
                SendAppStartRequest command = null;
                if (!string.IsNullOrWhiteSpace(model.sendData))
                {
                    command = JsonUtility.ToObj<SendAppStartRequest>(model.sendData);
                }
                UninstallCommandError(model.cuid, command);
                return;

            }
            else if (BsAction.UpdateLastAllToastTime == action)
            {

                // Stores the notice toast time only when the payload deserializes.
                var obj = JsonUtility.ToObj<UpdateLastAllToastTimeRequestModel>(message);
                if (obj != null)
                {

                    _userSettingDataHelper.SetSetNoticeToastDateTime(obj.NoticeToastDateTime);
                }
                return;
            }

        }

        /// <summary>
        /// async void, so callers continue at once. messageKey is translated through the localizer
        /// before display, and the answer is ignored.
        /// </summary>
        private async void AlertAll(string messageKey)
        {
            await _windowControlHelper.ShowDialog(new DialogDisplayInfo
            {
                title = _localizer.GetString("c_confirm"),
                message = _localizer.GetString(messageKey),
                type = DialogType.Alert,
                level = DialogLevel.Info,

            }, (DialogButtonSelect select) =>
            {
                //なにもしない
            }, true);
        }

        /// <summary>
        /// Invalid content group keys and missing valid content both end the app through the quit
        /// dialog.
        /// </summary>
        public async Task NoValidContent()
        {
            _logger.LogDebug("[Error] NoValidContent");

            var app_name = _localizer.GetString("app_name");
            await AppQuitDialogConfirm(_localizer.GetString("e_error_title"), _localizer.GetString("c_no_valid_content_confirm", app_name), LauncherAction.Quit);
        }

        /// <summary>
        /// Refreshes settings from the bridge first, then notifies the main window. It continues
        /// even when BsGetSettings returns false, sending whatever settings are already stored.
        /// Without a main window nothing is sent.
        /// </summary>
        public async void NotifyUpdateTotalSetting(string cuid)
        {
            // 全体設定を取得しポータルに返送する
            await BsGetSettings();
            //現在の設定内容をポータルに通知する
            var win = _windowControlHelper.GetWindow(WindowType.Main);
            if (win != null)
            {
                // Content options go out only for a non-blank cuid; the total-settings signal is
                // sent in both cases.
                if (!string.IsNullOrWhiteSpace(cuid))
                {
                    // コンテンツ設定
                    var installationInfo = _userSettingDataHelper.GetContentOptionSetting(cuid);
                    var contentOptionResult = new ContentOptionResult
                    {
                        cuid = cuid,
                        options = installationInfo,
                    };
                    var contentOptionJson = JsonUtility.SerializeToString(contentOptionResult);
                    // The channel names must match the listeners in the main window's renderer.
                    Electron.IpcMain.Send(win, "update_content_options", contentOptionJson);
                }
                Electron.IpcMain.Send(win, "update_total_settings", "");
            }
        }

        /// <summary>
        /// Returns the stored flag and, when asked and maintenance is on, also shows the
        /// maintenance dialog first.
        /// </summary>
        public async Task<bool> IsSocailMaintenance(bool dialogDisp)
        {
            if (dialogDisp && _socialMaintenance)
            {
                //ソーシャル機能をご利用いただけません
                await ShowSocailMaintenance();
            }
            return _socialMaintenance;
        }


        /// <summary>
        /// An invalid session ends the launcher through the quit dialog, with the logout
        /// confirmation text.
        /// </summary>
        private async Task InvalidSession()
        {
            _logger.LogDebug("[Error] InvalidSession");

            var app_name = _localizer.GetString("app_name");
            await AppQuitDialogConfirm(_localizer.GetString("c_confirm"), _localizer.GetString("c_invalid_session_logout_confirm", app_name), LauncherAction.Quit);
        }
        // ログアウト
        public async Task Logout()
        {
            // アプリ閉じる
            _windowControlHelper.RootWindowClose();
            // The root window is closed and tray-only is set before the logout URL is requested,
            // so a failed request leaves the launcher in the tray.
            SetAppStatus(AppStatus.TrayOnly);

            var serverLogoutResponseModel = await RequestGetLogoutUrl();
            if (serverLogoutResponseModel != null)
            {
                var urlObj = new Uri(serverLogoutResponseModel.access_url);
                var paramValues = HttpUtility.ParseQueryString(urlObj.Query);
                var compUrl = paramValues.Get("redirect_uri");
                compUrl = compUrl.Replace("https", "");
                compUrl = compUrl.Replace("http", "");

                var logoutWindow = await _windowControlHelper.CreateLogoutWindow(serverLogoutResponseModel.access_url);
                _logger.LogDebug("[LogoutWindow] compUrl => " + compUrl);
                if (logoutWindow != null)
                {
                    // Each finished load compares the page address, stripped the same way, with
                    // the redirect target. A page starting with that target counts as a completed
                    // logout.
                    logoutWindow.WebContents.OnDidFinishLoad += async () =>
                    {
                        var checkUrl = await logoutWindow.WebContents.GetUrl();
                        checkUrl = checkUrl.Replace("https", "");
                        checkUrl = checkUrl.Replace("http", "");
                        _logger.LogDebug($"[LogoutWindow] compUrl => {compUrl} | {checkUrl} match => {checkUrl.StartsWith(compUrl)}");
                        if (checkUrl.StartsWith(compUrl))
                        {
                            await LandalinLogoutCompleted(true);
                        }
                    };
                }
                else
                {
                    _logger.LogDebug("[LogoutWindow] create faild.");
                    // When the logout window cannot be created, completion runs with false, which
                    // leads to a quit instead of a new login.
                    await LandalinLogoutCompleted(false);
                }
            }
        }

        /// <summary>
        /// Clears all cookies through the host hook, tells the bridge Logout on success or Quit on
        /// failure, then disconnects all hubs. The finally block then opens a new login window or
        /// quits. An early return in the catch still runs finally, so this last step always
        /// happens.
        /// </summary>
        private async Task LandalinLogoutCompleted(bool result)
        {
            try
            {

                _logger.LogDebug("[LandalinLogoutCompleted] strart => " + result.ToString());
                // ログアウト完了
                //ログアウト時にcookieを全て削除する
                Electron.HostHook.Call("all_clear_cookie", "");
                _logger.LogDebug("[LandalinLogoutCompleted] all clear cookie.");

                var command = LauncherAction.Quit;
                if (result)
                {
                    command = LauncherAction.Logout;
                }
                _bridgeService
                .SendLauncherActionSync(new LauncherActionRequestModel
                {
                    launcher_action = command,
                });
                _logger.LogDebug($"[LandalinLogoutCompleted] send bridgeService => {command}");

                _signalControlHelper.DisconnectAll();
                _logger.LogInformation("[signal] Logout => DisconnectAll.");

            }
            catch (BsException bs)
            {
                var checkResult = await CommonCheckBsExceptionAsync(bs);
                if (!checkResult)
                {
                    return;
                }
            }
            catch (Exception e)
            {

                _logger.LogError(e, "[logout_complete error]");
            }
            finally
            {
                if (result)
                {
                    var window = await _windowControlHelper.CreateLoginWindow();
                    // The logout window is closed only once the new login window is ready to show,
                    // so there is never a moment with no window.
                    window.OnReadyToShow += async () =>
                    {
                        await _windowControlHelper.CloseWindow(WindowType.Logout);
                    };
                }
                else
                {
                    Electron.App.Quit();
                }
                _logger.LogDebug("[LandalinLogoutCompleted] end.");
            }
        }


        /// <summary>
        /// Asks the API for the logout URL for the stored account. Any failure returns null; API
        /// errors first go through the common handler, which may show a dialog.
        /// </summary>
        private async Task<ServerLogoutResponseModel> RequestGetLogoutUrl()
        {
            var api_url = "/api/logout/url";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            try
            {
                var acc_id = _userSettingDataHelper.GetAccId();
                var result = await _protocolRequester.Request<ServerLogoutRequestModel, ServerLogoutResponseModel>(api_url, new ServerLogoutRequestModel
                {
                    acc_id = acc_id,
                });
                _logger.LogDebug("[API] " + api_url + " access_url => " + result.access_url);
                return result;
            }
            catch (ApiException ae)
            {
                await CommonCheckApiException(ae);
                return null;
            }
            catch (Exception e)
            {
                _logger.LogError("[API(" + api_url + ") Error] => " + e.Message);
                _logger.LogError(e.StackTrace);
                return null;
            }
            finally
            {
                _logger.LogDebug($"[API] " + api_url + " end ----------------------------------------");
            }
        }

        /// <summary>
        /// Without a stored account id it returns false without contacting the bridge. Otherwise
        /// the bridge's options replace the stored bridge options, and bridge errors go through the
        /// common handler.
        /// </summary>
        public async Task<bool> BsGetSettings()
        {
            // 起動時Bridgeサービスから全体の設定内容を取得しユーザー設定テーブルを更新する
            try
            {
                string acc_id = _userSettingDataHelper.GetAccId();
                if (acc_id == null)
                {
                    return false;
                }
                var result = await _bridgeService.SendLauncherAction<GetSettingsRequestModel, GetSettingsResultModel>(new GetSettingsRequestModel
                {
                    acc_id = acc_id,
                });

                _userSettingDataHelper.SetBsOptions(result.options);
                return true;
            }
            catch (BsException bs)
            {
                await CommonCheckBsExceptionAsync(bs);
                return false;
            }
            catch (Exception e)
            {
                _logger.LogError("[BridgeService Error] BsGetSettings :" + e.Message);
                _logger.LogError(e.StackTrace);
                return false;
            }
        }

        public void SetStartupTray(Action startupTray)
        {
            _startupTray = startupTray;
        }
        /// <summary>
        /// SetStartupTray must be called first; the callback field starts out null.
        /// </summary>
        public void StartupTray()
        {
            _startupTray();
        }
        public bool isStratupTray()
        {
            return _isStartupTray;
        }
        public void SetIsStartupTray(bool start)
        {
            _isStartupTray = start;
        }

        /// <summary>
        /// Returns false when a non-blank beforePath equals path exactly, using case-sensitive
        /// string equality. Otherwise it reports whether path joined with contentDirName exists as
        /// a directory.
        /// </summary>
        public bool CheckExistsDir(string path, string contentDirName, string beforePath = null)
        {
            if (!string.IsNullOrWhiteSpace(beforePath) && path == beforePath)
            {
                // 現在の場所からの変更はしない
                return false;
            }
            return System.IO.Directory.Exists(System.IO.Path.Combine(path, contentDirName));
        }

        /// <summary>
        /// Does nothing for an unknown cuid; otherwise the content's name is placed in the
        /// maintenance message.
        /// </summary>
        public async Task ShowContentMaintenaceDialog(string cuid)
        {
            var item = _userSettingDataHelper.GetContentInfo(cuid);
            if (item == null)
            {
                return;
            }
            await _windowControlHelper.ShowDialog(new DialogDisplayInfo
            {
                level = DialogLevel.Error,
                type = DialogType.Maintenance,
                parent = WindowType.Main,
                title = _localizer.GetString("c_content_maintenance"),
                message = _localizer.GetString("c_content_maintenance_confirm", item.name),
            }, (DialogButtonSelect select) =>
            {
                // 何もしない
            }, true);

        }


        /// <summary>
        /// Starts the executable through the shell, with its own folder as the working directory.
        /// On Windows the RunAs verb asks for elevation, which needs UseShellExecute. Disposing the
        /// Process object does not end the started program. Any exception, including a declined
        /// elevation prompt, returns false.
        /// </summary>
        private bool ExeStart(string path, string argumnets)
        {
            try
            {
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = path;
                    proc.StartInfo.Verb = OperatingSystem.IsWindows() ? "RunAs" : "";
                    proc.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(path);
                    proc.StartInfo.UseShellExecute = true;
                    proc.StartInfo.Arguments = argumnets;
                    var result = proc.Start();
                    if (result)
                    {
                        _logger.LogInformation("[ExeStart Start]");
                    }
                    return result;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "[ExeStart Start Error]");
                return false;
            }
        }

        /// <summary>
        /// Returns at once while a tray dialog is still open. Outside tray mode it quits directly.
        /// In tray mode, launcherQuit forces the quit; otherwise the bridge state decides.
        /// Executing or AccountChecking only informs, InstallingUpdating asks, and any other state
        /// stops the service and quits. Any exception quits and returns false.
        /// </summary>
        public async Task<bool> QuitApp(bool launcherQuit = false)
        {
            try
            {
                // ダイアログの結果がまだ出てないときに終了するとフラグ完了取れない
                if (_windowControlHelper.IsTrayDialogFlag())
                {
                    return true;
                }
                _logger.LogInformation($"[QuitApp] _isStartupTray => {_isStartupTray} launcherQuit => {launcherQuit}");
                if (_isStartupTray)
                {
                    // 特定の場合はインストールやアップデート中ダイアログの確認を飛ばして強制終了する
                    if (launcherQuit)
                    {
                        Electron.App.Quit();
                        return true;
                    }
                    var serviceState = await _bridgeService.SendLauncherAction<ServiceStateRequestModel, ServiceStateResultModel>(new ServiceStateRequestModel
                    {
                    });
                    switch (serviceState.serviceState)
                    {
                        case ServiceState.Executing:
                        case ServiceState.AccountChecking:
                            _windowControlHelper.SetTrayDialogFlag(true);
                            await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                            {
                                title = _localizer.GetString("c_confirm"),
                                message = _localizer.GetString($"c_bridge_service_state_{serviceState.serviceState}"),
                                type = DialogType.Alert,
                                level = DialogLevel.Info,
                                controlId = "tray_dialog"

                            }, (DialogButtonSelect select) =>
                            {
                                //何もしない
                            }, true);
                            break;
                        case ServiceState.InstallingUpdating:
                            _windowControlHelper.SetTrayDialogFlag(true);
                            await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                            {
                                title = _localizer.GetString("c_confirm"),
                                message = _localizer.GetString($"c_bridge_service_state_{serviceState.serviceState}"),
                                type = DialogType.Confirm,
                                level = DialogLevel.Info,
                                controlId = "tray_dialog"

                            }, (DialogButtonSelect select) =>
                            {
                                if (select == DialogButtonSelect.Yes)
                                {
                                    // Only Yes stops the service and quits; any other answer keeps
                                    // the launcher running.
                                    StopBridgeService();
                                }
                            }, true);
                            break;
                        default:
                            StopBridgeService();
                            break;
                    }

                }
                else
                {
                    Electron.App.Quit();
                }
            }
            catch (BsException bs)
            {
                _logger.LogError($"[QuitApp Error] {bs.ErrorCode}");
                Electron.App.Quit();
                return false;
            }
            catch (Exception e)
            {
                _logger.LogError("[QuitApp Error] " + e.Message);
                _logger.LogError(e.StackTrace ?? "");
                Electron.App.Quit();
                return false;
            }
            return true;

        }

        /// <summary>
        /// Asks the bridge to stop its service. Errors are only logged, and the finally block quits
        /// Electron in every case.
        /// </summary>
        private void StopBridgeService()
        {
            try
            {
                _bridgeService.SendLauncherActionSync(new LauncherActionBaseModel { launcher_action = LauncherAction.StopService });
            }
            catch (BsException bs)
            {
                _logger.LogError($"[StopBridgeService Error] {bs.ErrorCode}");
            }
            catch (Exception e)
            {
                _logger.LogError("[StopBridgeService Error] " + e.Message);
                _logger.LogError(e.StackTrace ?? "");
            }
            finally
            {
                Electron.App.Quit();
            }
        }

        /// <summary>
        /// Shows at most one hide dialog at a time. When the stored notification settings ask for a
        /// quit confirmation, the root window closes only on Yes. Missing settings or a disabled
        /// flag close it to the tray at once.
        /// </summary>
        public async Task HideApp()
        {
            // ダイアログ判定
            if (_windowControlHelper.IsHideAppDialogFlag())
            {
                // ダイアログ表示中は呼ばない
                return;
            }

            var notificationSettings = _userSettingDataHelper.GetNotificationSettings();
            if (notificationSettings != null && notificationSettings.app_quit_dialog_display)
            {
                _windowControlHelper.SetHideAppDialogFlag(true);
                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_confirm"),
                    message = _localizer.GetString($"c_app_quit_confirm"),
                    type = DialogType.CheckBoxConfirm,
                    level = DialogLevel.Info,
                    controlId = "app_quit_dialog_display"
                }, (DialogButtonSelect select) =>
                {
                    if (select == DialogButtonSelect.Yes)
                    {
                        _windowControlHelper.RootWindowClose();
                        SetAppStatus(AppStatus.TrayOnly);
                    }
                }, true);
            }
            else
            {
                _windowControlHelper.RootWindowClose();
                SetAppStatus(AppStatus.TrayOnly);
            }
        }

        /// <summary>
        /// async void, and it runs only while a main window exists. A provided executable is run
        /// first, and a successful start reports completion directly. A missing executable or a
        /// failed start shows the confirm dialog, where Yes reports completion on the thread pool
        /// and any other answer does nothing.
        /// </summary>
        private async void InstallCommandError(string cuid, SendAppStartRequest command = null)
        {
            _logger.LogInformation("[InstallCommandError] cuid => " + cuid + " command => " + command?.exePath);
            var win = _windowControlHelper.GetWindow(WindowType.Main);
            if (win == null)
            {
                return;
            }
            if (command != null && !string.IsNullOrWhiteSpace(command.exePath))
            {
                var isSuccess = ExeStart(command.exePath, command.arguments);
                _logger.LogInformation($"=== InstallCommandError => {isSuccess} exePath => {command.exePath} arguments => {command.arguments}");
                if (isSuccess)
                {
                    await InstallCommandErrorCompleted(cuid);
                    return;
                }
            }
            await _windowControlHelper.ShowDialog(new DialogDisplayInfo
            {
                title = _localizer.GetString("c_confirm"),
                message = _localizer.GetString("e_content_operetion_error_FailedInstallCommand"),
                type = DialogType.Confirm,
                level = DialogLevel.Info,
                parent = WindowType.Main,
                controlId = "install_command_error_dialog"

            }, (DialogButtonSelect select) =>
            {
                if (select == DialogButtonSelect.Yes)
                {
                    Task.Run(async () =>
                    {
                        await InstallCommandErrorCompleted(cuid);

                    });
                }

            }, true);
        }

        /// <summary>
        /// Needs a stored content login code for the cuid. Without one nothing is sent, though the
        /// finally log still runs. The code and stored start parameters go to the bridge with the
        /// install-command-completed flag set.
        /// </summary>
        private async Task InstallCommandErrorCompleted(string cuid)
        {
            string typename = "InstallCommandErrorCompleted";
            try
            {
                _logger.LogDebug($"[BridgeService] send {typename} start ----------------------------------------");
                var code = _userSettingDataHelper.GetContentLoginCode(cuid);
                if (code == null)
                {
                    return;
                }

                await _bridgeService.SendLauncherAction<ContentLoginCcompletedRequestModel, LauncherActionResponseModel>(new ContentLoginCcompletedRequestModel
                {
                    cuid = cuid,
                    code = code,
                    start_params = _userSettingDataHelper.GetContentStartParams(cuid),
                    isInstallCommandCcompleted = true
                });


            }
            catch (BsException bs)
            {
                _logger.LogError($"[InstallCommandError Error] {bs.ErrorCode}");
            }
            catch (Exception e)
            {
                _logger.LogError("[InstallCommandError Error] " + e.Message);
                _logger.LogError(e.StackTrace ?? "");
            }
            finally
            {
                _logger.LogDebug($"[BridgeService] send {typename} start ----------------------------------------");
            }
        }

        /// <summary>
        /// Mirrors the install path: a successful start reports completion, and otherwise a dialog
        /// follows. Yes reports completion on the thread pool, and any other answer refreshes the
        /// settings so the main window shows the current content state.
        /// </summary>
        private async void UninstallCommandError(string cuid, SendAppStartRequest command = null)
        {
            _logger.LogInformation("[UninstallCommandError] cuid => " + cuid + " command => " + command?.exePath);
            var win = _windowControlHelper.GetWindow(WindowType.Main);
            if (win == null)
            {
                return;
            }
            if (command != null && !string.IsNullOrWhiteSpace(command.exePath))
            {
                var isSuccess = ExeStart(command.exePath, command.arguments);
                _logger.LogInformation($"=== UninstallCommandError => {isSuccess} exePath => {command.exePath} arguments => {command.arguments}");
                if (isSuccess)
                {
                    await UninstallCommandErrorCompleted(cuid);
                    return;
                }
            }
            await _windowControlHelper.ShowDialog(new DialogDisplayInfo
            {
                title = _localizer.GetString("c_confirm"),
                message = _localizer.GetString("e_content_operetion_error_FailedUnInstallCommand"),
                type = DialogType.Confirm,
                level = DialogLevel.Info,
                parent = WindowType.Main,
                controlId = "uninstall_command_error_dialog"

            }, (DialogButtonSelect select) =>
            {
                if (select == DialogButtonSelect.Yes)
                {
                    Task.Run(async () =>
                    {
                        await UninstallCommandErrorCompleted(cuid);
                    });
                }
                else
                {
                    NotifyUpdateTotalSetting(cuid);
                }

            }, true);
        }

        /// <summary>
        /// Sends an uninstall request with the command-completed flag. Errors are only logged and
        /// never reach the common handler.
        /// </summary>
        private async Task UninstallCommandErrorCompleted(string cuid)
        {
            string typename = "UninstallCommandErrorCompleted";
            try
            {
                _logger.LogDebug($"[BridgeService] send {typename} start ----------------------------------------");

                await _bridgeService.SendLauncherAction<ContentUninstallRequestModel, LauncherActionResponseModel>(new ContentUninstallRequestModel
                {
                    cuid = cuid,
                    isUninstallCommandCompleted = true,
                });


            }
            catch (BsException bs)
            {
                _logger.LogError($"[UninstallCommandErrorCompleted Error] {bs.ErrorCode}");
            }
            catch (Exception e)
            {
                _logger.LogError("[UninstallCommandErrorCompleted Error] " + e.Message);
                _logger.LogError(e.StackTrace ?? "");
            }
            finally
            {
                _logger.LogDebug($"[BridgeService] send {typename} start ----------------------------------------");
            }
        }
        /// <summary>
        /// Records a content execution with Japanese as the language and from_shortcut false, and
        /// discards the response.
        /// </summary>
        public async Task RequestBrowserTitleRequestContentExecuteLogSave(string cuid)
        {
            await RequestContentExecuteLogSave(cuid, LanguageDefine.ja,false);
        }

        /// <summary>
        /// Failures return null; API errors first go through the common handler, which may show a
        /// maintenance, fraud or quit dialog. The shown callers ignore the result.
        /// </summary>
        private async Task<ContentExecuteLogResponseModel> RequestContentExecuteLogSave(string cuid, LanguageDefine language, bool from_shortcut)
        {
            var api_url = "/api/content/execute/log/save";
            _logger.LogDebug($"[API] {api_url} start ----------------------------------------");
            try
            {
                var acc_id = _userSettingDataHelper.GetAccId();
                var result = await _protocolRequester.Request<ContentExecuteLogRequestModel, ContentExecuteLogResponseModel>(api_url, new ContentExecuteLogRequestModel
                {
                    acc_id = acc_id,
                    content_unique_id = cuid,
                    language = language,
                    from_shortcut = from_shortcut,
                });
                return result;
            }
            catch (ApiException ae)
            {
                await CommonCheckApiException(ae);
                return null;
            }
            catch (Exception e)
            {
                _logger.LogError("[API(" + api_url + ") Error] => " + e.Message);
                _logger.LogError(e.StackTrace);
                return null;
            }
            finally
            {
                _logger.LogDebug($"[API] {api_url} end ----------------------------------------");
            }
        }

        /// <summary>
        /// Marks the app as Error. In tray-startup mode it closes only the root window; otherwise
        /// it quits, using the message variant that names the app.
        /// </summary>
        public async Task WindowStartUpError()
        {
            _logger.LogDebug("[WindowStartUpError]");

            _appStatus = AppStatus.Error;
            if (_isStartupTray)
            {
                await RootWindoCloseDialogConfirm(_localizer.GetString("e_error_title"), _localizer.GetString("e_window_open_faild"));
            }
            else
            {
                var app_name = _localizer.GetString("app_name");
                await AppQuitDialogConfirm(_localizer.GetString("e_error_title"), _localizer.GetString("e_window_open_faild_quit", app_name), LauncherAction.Quit);
            }
        }
    }

}
