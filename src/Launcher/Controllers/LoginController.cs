/*
 * Drives the launcher's sign-in window. It fetches a login access URL and token from the server
 * and opens the login page in a child window. When that page reaches the redirect address, it asks
 * the server for the account's login state. Depending on that state it shows a penalty or failure
 * dialog, switches the login window to a mail auth-code step, or runs the launcher login sequence:
 * load per-account settings, announce the user online, tell the game process over the pipe, open
 * the main window and close the login window. Window messages arrive through OnUiEvent handlers
 * registered in Index, and replies go back over Electron IPC. The pending account ID held by the
 * user-setting helper links the login-state check, the auth-code calls and the final login.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Ocean.Commons;
using Ocean.Commons.Client;
using Ocean.Commons.Defines;
using Ocean.Commons.Models;
using Ocean.Commons.Models.Protocols;
using Ocean.Launcher.Libraries;
using Ocean.Launcher.Libraries.Helper;
using Ocean.Launcher.Models;
using Ocean.Launcher.ViewModels;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ElectronNET.API;
using System.Web;
using System.Collections.Specialized;
using Ocean.Commons.NamedPipe.Models;
using Ocean.Launcher.Resources;

namespace Launcher.Controllers
{
    /// <summary>
    /// LoginController
    /// </summary>
    public class LoginController : OceanController<LoginController>
    {
        /// <summary>
        /// Used only once login succeeds, to send the account's Online state over the general hub.
        /// </summary>
        private ISignalControlHelper _signal;
        /// <summary>
        /// Read when requesting the access URL, to decide the debug_user flag.
        /// </summary>
        private IWebHostEnvironment _environment;
        /// <summary>
        /// Localization key of the generic login-failure message, used when no more specific
        /// message applies and as the fallback key passed to GetErrorMsg.
        /// </summary>
        private readonly string _login_default_error_key = "e_error_code_LoginFailed";
        /// <summary>
        /// LoginController
        /// </summary>
        /// <param name="localizer"></param>
        /// <param name="usHelper"></param>
        /// <param name="wHelper"></param>
        /// <param name="pReq"></param>
        /// <param name="logger"></param>
        /// <param name="communicator"></param>
        /// <param name="signal"></param>
        /// <param name="environment"></param>
        /// <param name="social"></param>
        /// <param name="appHelper"></param>
        public LoginController(
            IStringLocalizer<SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wHelper,
            IProtocolRequester pReq,
            ILogger<LoginController> logger,
            IBridgeServiceCommunicator communicator,
            ISignalControlHelper signal,
            IWebHostEnvironment environment,
            ISocialDataHelper social,
            IAppHelper appHelper
        ) : base(localizer, usHelper, wHelper, pReq, communicator, logger, social, appHelper)
        {
            _logger = logger;
            _signal = signal;
            _environment = environment;
        }

        /// <summary>
        /// Page Index
        /// </summary>
        /// <returns></returns>
        public async Task<IActionResult> Index()
        {
            // ログイン前状態
            _appHelper.ClearLoginData();
            // Login data is cleared and the app status reset before anything else, so each visit
            // to this page starts from the pre-login state.
            _appHelper.SetAppStatus(AppStatus.Nomal);
            // These view flags are set before the access URL request, so the view receives them
            // whether or not that request succeeds.
            ViewBag.authCodeConfirm = true;
            ViewBag.isOceanLogin = true;
            string compUrl = null;
            // RequestGetAccessUrl returns null after it has already shown an error dialog, or
            // after the shared API check handled the error; in that case the view renders with no
            // iframe URL and none of the UI handlers below are registered.
            GetAccessUrlResponseModel model = await RequestGetAccessUrl();
            if (model != null)
            {
                // Cache clearing uses the date returned with the access URL and is awaited before
                // the URL is handed to the view.
                await _appHelper.CrearCache(model.cache_clear_date);
                ViewBag.LoginIframeUrl = model.access_url;
                // Kept as a local that the handlers below capture; C# lambdas capture the variable
                // itself, so when back_login reassigns it, later get_login_state calls and
                // page-load checks use the new token.
                string token = model.access_token;
                BrowserWindow loginWindow = null;
                // ElectronNET側でウィンドウが表示されるまでに時間がかかる環境があるので、繰り返しチェック
                int count = 1;
                // Tries at most five times, 200 ms apart, so about one second in all; an exception
                // from GetWindow counts as a miss. If the window is found on the third try, the
                // success log shows count 3. If it never appears, count ends at 6 and the child
                // window is skipped, but the UI handlers are still registered.
                while (loginWindow == null && count <= 5)
                {
                    try
                    {
                        _logger.LogDebug("[Login Strart] count => " + count);
                        loginWindow = _windowControlHelper.GetWindow(WindowType.Login);
                    }
                    catch (Exception)
                    {
                    }
                    if (loginWindow == null)
                    {
                        await Task.Delay(200);
                        ++count;
                    }
                }
                if (loginWindow != null)
                {
                    _logger.LogDebug("[Login Strart success] count => " + count);
                    // The child window loads the same access URL; its completed page loads are
                    // what trigger the login-state check.
                    BrowserWindow authCodeInputWindow = await _windowControlHelper.CreateLoginChildWindow(model.access_url);
                    try
                    {
                        Uri uri = new Uri(model.access_url);
                        NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
                        // redirect_uri is the address the login page navigates to once the user
                        // has signed in. If it is absent, compUrl is null, Replace throws, and the
                        // catch below shows the login error.
                        compUrl = query.Get("redirect_uri");
                        var checkUrl = compUrl.Replace("https", "");
                        checkUrl = checkUrl.Replace("http", "");
                        _logger.LogDebug("[LoginChildWindow] compUrl => " + compUrl);
                        // Fires after every finished page load in the child window, not only the
                        // last one, so the URL test below filters out intermediate login pages.
                        authCodeInputWindow.WebContents.OnDidFinishLoad += async () =>
                        {
                            try
                            {
                                 // The current URL gets the same scheme stripping as the redirect
                                 // address so the two strings are comparable.
                                 string curl= await authCodeInputWindow.WebContents.GetUrl();
                                curl = curl.Replace("https", "");
                                curl = curl.Replace("http", "");
                                _logger.LogDebug($"[LoginChildWindow] checkUrl => {checkUrl} | {curl} match => { curl.StartsWith(checkUrl)}");
                                // Only a page whose stripped URL starts with the stripped redirect
                                // address counts as a finished sign-in and starts the login-state
                                // check with the current token.
                                if (curl.StartsWith(checkUrl))
                                {
                                    await CheckLoginState(token);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors inside this event handler cannot reach Index, so they are
                                // logged here and reported with the generic login-failure dialog,
                                // which closes the root window on OK.
                                _logger.LogError(ex, "[LoginChildWindow OnDidFinishLoad Error]");
                                var errorMsg = _localizer[_login_default_error_key];
                                await ShowLoginError(errorMsg);
                            }
                        };
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "[LoginChildWindow Error]");
                        var errorMsg = _localizer[_login_default_error_key];
                        await ShowLoginError(errorMsg);
                    }
                }
                // Lets the view request the same login-state check on demand; it runs on a
                // thread-pool task so the UI event callback returns immediately.
                OnUiEvent("get_login_state", (args) => {
                    Task.Run(async () =>
                    {
                        await CheckLoginState(token);
                    });
                });
                // Asks for confirmation first; only an OK answer starts ResendAuthCode, again on a
                // background task so the dialog callback returns at once.
                OnUiEvent("resend_authcode_request", async (args) =>
                {
                    // 確認メッセージ表示
                    await _windowControlHelper.ShowDialog( new DialogDisplayInfo() { title = _localizer["c_confirm"], message = _localizer["c_resend_authcode_confirm"], type = DialogType.Confirm, level = DialogLevel.Info, parent = WindowType.Login }, (DialogButtonSelect select) =>
                    {
                        if (select == DialogButtonSelect.OK)
                        {
                            // 認証コードの再送信を依頼する
                            Task.Run(async () =>
                            {
                                await ResendAuthCode();
                            });
                        }
                    }, true);
                });
                OnUiEvent("check_authcode", async (args) =>
                {
                    // The argument is cast straight to string. Blank or whitespace input is
                    // rejected locally with e_authcode_empty and no server call.
                    string inputAuthCode = (string)args;
                    // 認証コードが入力されていない
                    if (string.IsNullOrWhiteSpace(inputAuthCode))
                    {
                        var errorMsg = _localizer["e_authcode_empty"];
                        SendAuthCodeCheckResult(false, errorMsg);
                        return;
                    }

                    // 認証コードを確認する
                    bool isSuccess = await CheckAuthCode(inputAuthCode);
                    // CheckAuthCode already reports every failure to the view itself, so only the
                    // success path is handled here, going straight to the launcher login.
                    if (isSuccess)
                    {
                        await LauncherLogin();
                    }
                });
                OnUiEvent("back_login", async (args) =>
                {
                    // Going back from the auth-code step requests a fresh access URL with
                    // auto-login forced off; a null result means an error was already reported, so
                    // nothing changes.
                    var reLoginModel = await RequestGetAccessUrl(true);
                    if (reLoginModel == null)
                    {
                        return;
                    }
                    // Replacing the captured token and clearing the pending account ID discards
                    // the half-finished two-step login.
                    token = reLoginModel.access_token;
                    _userSettingDataHelper.SetPendingAuthenticationAccId(null);
                    // The inner login window, hidden when the auth-code step was shown, is
                    // reloaded with the new access URL and shown again.
                    var win = _windowControlHelper.GetWindow(WindowType.LoginInner);
                    if (win != null)
                    {
                        try
                        {
                            Uri uri = new Uri(reLoginModel.access_url);
                            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
                            // A parse failure here shows the login error, but the window still
                            // loads and shows the new URL afterwards.
                            compUrl = query.Get("redirect_uri");
                            _logger.LogDebug("[LoginChildWindow] compUrl => " + compUrl);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "[LoginChildWindow Error]");
                            var errorMsg = _localizer[_login_default_error_key];
                            await ShowLoginError(errorMsg);
                        }
                        win.LoadURL(reLoginModel.access_url);
                        win.Show();
                    }
                    // Tells the view to leave the auth-code screen; this is sent even when the
                    // inner window is not found.
                    this.SendIpcLoginWindow("hide_authcode_confirm", "");
                });
            }
            else
            {
                // With no access URL the view gets a null iframe URL.
                ViewBag.LoginIframeUrl = null;
            }
            return View(new BaseLayoutModel());
        }

        /// <summary>
        /// アクセスURLの取得
        /// </summary>
        /// <param name="reLogin"></param>
        /// <returns></returns>
        private async Task<GetAccessUrlResponseModel> RequestGetAccessUrl(bool reLogin = false)
        {
            const string api_url = "/api/login/url";
            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
            try
            {
                // 端末ID
                string device_id = _userSettingDataHelper.GetDeviceId();
                // The request needs a device ID. Without one, the generic error dialog is shown,
                // closing the root window on OK, and no API call is made.
                if (string.IsNullOrWhiteSpace(device_id))
                {
                    await ShowLoginError(_localizer["e_error_code_Error"]);
                    return null;
                }

                // debug_user is sent as true when the host environment is Development or reports
                // IsLocal.
                var isDebug = this._environment.IsDevelopment() ||  this._environment.IsLocal();

                var autoLogin = _userSettingDataHelper.GetSettingsAutoLogin();

                // 再ログインの場合は、自動ログインを無効にする
                if (reLogin)
                {
                    // A re-login always sends auto_login as false, regardless of the saved
                    // setting.
                    autoLogin = false;
                }

                var res = await _protocolRequester.Request<GetAccessUrlRequestModel, GetAccessUrlResponseModel>(api_url, new GetAccessUrlRequestModel()
                {
                    device_id = device_id,
                    debug_user = isDebug,
                    auto_login = autoLogin,
                });
                _logger.LogDebug("[API] " + api_url + " : " + res.access_url);

                // タスクトレイ起動
                _appHelper.StartupTray();

                // The tray is started only on this success path, just before the model is
                // returned; every failure path below returns null.
                return res;
            }
            catch (ApiException ex)
            {
                // A false result from the shared API check means the error counts as handled, and
                // no login dialog is shown. Otherwise the server message is localized, falling
                // back to the generic login-failure key.
                if (await CommonCheckApiExceptionAsync(ex))
                {
                    var errorMsg = GetErrorMsg(ex.Message, null, _login_default_error_key);
                    await ShowLoginError(errorMsg);
                }
            }
            catch (Exception ex)
            {
                // Any other failure is logged and reported with the generic login-failure message;
                // both catch paths fall through to return null.
                OutputErrorException("API(" + api_url + ")", ex);
                var errorMsg = GetErrorMsg(_login_default_error_key);
                await ShowLoginError(errorMsg);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
            return null;
        }

        /// <summary>
        /// ログイン状態を判定し、ログインが可能であればランチャーの起動を行う
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        private async Task CheckLoginState(string accessToken)
        {
            // An empty errorMsg after the try block is what marks success; each failing branch
            // below sets it to a non-empty localized message.
            string errorMsg = String.Empty;
            GetLoginStateResponseModel response = null;
            try
            {
                // States not matched below, such as an authentication failure that requires an
                // auth code, leave errorMsg empty and continue to the login path.
                response = await this.GetLoginState(accessToken);

                // 刑罰期間中
                if (response.login_state == LoginState.SuspensionPenalty)
                {
                    var penaltyDateValue = response.penalty_date;
                    // The penalty end date from the server is parsed and formatted as yyyy/MM/dd
                    // HH:mm, then passed as the argument of the e_account_limit message.
                    var penaltyDate = TimeUtility.ParseDate(penaltyDateValue, false);
                    var dateString = TimeUtility.FormatString(penaltyDate, "yyyy/MM/dd HH:mm");
                    errorMsg = _localizer["e_account_limit", dateString];
                }
                else if (response.login_state == LoginState.SuspensionPenaltyIndefinitely)
                {
                    errorMsg = _localizer["e_account_limit_indefinitely"];
                }
                else if (response.login_state == LoginState.AuthenticationFailure
                         && !response.check_auth_code)
                {
                    // ログインに失敗しました
                    errorMsg = this.GetErrorMsg(this._login_default_error_key);
                }
            }
            catch (ApiException e)
            {
                var commonResult = await CommonCheckApiExceptionAsync(e);
                // If the shared API check returns false, the method ends quietly, storing no
                // account ID and showing no dialog.
                if (!commonResult)
                {
                    return;
                }

                // Other API errors use the server message key, with the generic login-failure key
                // as fallback.
                errorMsg = this.GetErrorMsg(e.Message, null, this._login_default_error_key);
            }
            catch (Exception)
            {
                // Non-API failures end here with the generic message, including a null response,
                // whose login_state access throws inside the try.
                errorMsg = this.GetErrorMsg(this._login_default_error_key);
            }

            // エラーが発生したので返す
            if (!string.IsNullOrEmpty(errorMsg))
            {
                // エラーメッセージ表示
                await ShowLoginError(errorMsg);
                // Every error ends the attempt with a dialog that closes the root window on OK.
                return;
            }

            // Stored as pending before the branch, so both the auth-code calls and LauncherLogin
            // can read it later.
            this._userSettingDataHelper.SetPendingAuthenticationAccId(response.acc_id);

            // エラーが発生していない場合かつ２段階認証が必要な場合
            if (response.check_auth_code)
            {
                // A missing mail address is turned into an empty string before it is sent to the
                // view.
                response.mail_address = response.mail_address == null ? "" : response.mail_address;
                var mailAddress = response.mail_address;

                // Switches the login window to the auth-code screen and hides the inner login
                // page; LauncherLogin then runs only after check_authcode succeeds.
                this.SendIpcLoginWindow("show_authcode_confirm", mailAddress);

                var win = this._windowControlHelper.GetWindow(WindowType.LoginInner);

                win?.Hide();

                return;
            }


            // ログイン情報をGame.exeに送信
            await LauncherLogin();
        }

        /// <summary>
        /// ログインプロセス開始
        /// </summary>
        /// <returns></returns>
        private async Task LauncherLogin()
        {
            // Progress moves through ServerAuthenticated, LoadUserSettingData, SignalConnected and
            // Completed in that order; an exception leaves it at the last stage reached.
            this._userSettingDataHelper.SetLoginProggress(LauncherLoginProgress.ServerAuthenticated);

            // Read before it is cleared below; this is the value stored by CheckLoginState.
            var accId = this._userSettingDataHelper.GetPendingAuthenticationAccId();

            try
            {
                // A first login on this account creates a settings file seeded with the current
                // language; otherwise the existing file is loaded.
                if (!this._userSettingDataHelper.LoadSettingFileByAccId(accId))
                {
                    var language = this._userSettingDataHelper.GetLanguage(true).Value;
                    this._userSettingDataHelper.CreateUserSettings(accId, new UserSettingModel() { Language = language });
                }
                this._userSettingDataHelper.SetLoginProggress(LauncherLoginProgress.LoadUserSettingData);
                // The pending ID is cleared only once settings are ready, so a failure above
                // leaves it set.
                this._userSettingDataHelper.SetPendingAuthenticationAccId(null);
            }
            catch (BsException e)
            {
                await CommonCheckBsExceptionAsync(e);
                return;
            }
            catch (Exception ex)
            {
                OutputErrorException("Load UserSettingData", ex);
                // A settings failure shows the access-URL failure message and stops before any hub
                // or game notification.
                await ShowLoginError(_localizer["e_login_error_AccessUrlFailure"]);
                return;
            }

            // Environment info is gathered and sent on a background task that is not awaited, so
            // it never delays the login; that method catches its own errors.
            _ = Task.Run(() =>
            {
                return this.SendLauncherEnvironmentalInformation();
            });

            try
            {
                _socialDataHelper.LoginCompleted(_appHelper.SignalSendMaintenance);
                // Announces the account as Online on the general hub, after the social helper has
                // been told login completed.
                _signal.Send(HubType.general, GeneralServerHubMethod.SendLoginState,
                    accId
                    , CommunityState.Online.ToString()
                );
                this._userSettingDataHelper.SetLoginProggress(LauncherLoginProgress.SignalConnected);

                // ログイン情報をGame.exeに送信
                this._pipe.SendLauncherActionSync(new LoginRequestModel()
                {
                    launcher_action = LauncherAction.Login,
                    acc_id = accId,
                });

                // Completed is set after the game process has been sent the login action, and
                // before the main window opens.
                this._userSettingDataHelper.SetLoginProggress(LauncherLoginProgress.Completed);

                // メインウィンドウをアクティブにする
                await this._windowControlHelper.CreateMainWindow();

                // ログインウィンドウをクローズ
                await _windowControlHelper.CloseWindow(WindowType.Login);
            }
            catch (BsException e)
            {
                // An error in this block is reported after the earlier steps of the same block
                // have already run; none of them is undone here.
                await CommonCheckBsExceptionAsync(e);
            }
            catch (Exception ex)
            {
                OutputErrorException("CheckLoginState", ex);
                await ShowLoginError(_localizer["e_error_code_Error"]);
            }
        }

        /// <summary>
        /// ログイン要求
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task<GetLoginStateResponseModel> GetLoginState(string token)
        {
            const string api_url = "/api/login/state";
            this._logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
            try
            {
                // Posts the access token and returns the server's login state. Exceptions go back
                // to CheckLoginState unchanged; this method only adds the start and end debug log
                // lines.
                GetLoginStateResponseModel result = await this._protocolRequester.Request<GetLoginStateRequestModel, GetLoginStateResponseModel>(api_url, new GetLoginStateRequestModel
                {
                    access_token = token
                });
                return result;
            }
            catch (ApiException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this._logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
        }

        /// <summary>
        /// 認証コードを確認する
        /// </summary>
        /// <param name="inputAuthCode">入力した認証コード</param>
        /// <returns></returns>
        private async Task<bool> CheckAuthCode(string inputAuthCode)
        {
            const string api_url = "/api/login/authcode/check";
            try
            {
                this._logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
                // Only whether the call throws matters; the response body is not read.
                await this._protocolRequester.Request<CheckAuthCodeRequestModel, CheckAuthCodeResponseModel>(api_url, new CheckAuthCodeRequestModel()
                {
                    acc_id = _userSettingDataHelper.GetPendingAuthenticationAccId(),
                    device_id = _userSettingDataHelper.GetDeviceId(),
                    auth_code = inputAuthCode
                });

                // ローディング終了
                SendAuthCodeCheckResult(true);
                // ランチャー起動
                return true;
            }
            catch (ApiException ex)
            {
                // As with the other API calls, a false result from the shared check means the
                // error was handled elsewhere and nothing is sent to the view.
                var commonResult = await CommonCheckApiExceptionAsync(ex);
                if (commonResult)
                {
                    // The server message is localized with e_error_authcode as the fallback key.
                    var errorMsg = GetErrorMsg(ex.Message, null, "e_error_authcode");
                    // エラーコード「入力された認証コードが一致しないとき」
                    if (ex.ErrorCode == ErrorCode.NotMatchLoginAuthCode)
                    {
                        // A wrong code is reported inline with the input still enabled, so another
                        // code can be entered.
                        SendAuthCodeCheckResult(false, errorMsg);
                    }
                    // エラーコード「有効期限切れ」か「認証コード不一致カウント超過」
                    else if (ex.ErrorCode == ErrorCode.ExpiredLoginAuthCode
                            || ex.ErrorCode == ErrorCode.CountOverLoginAuthCode)
                    {
                        // An expired code or too many wrong attempts is reported inline with
                        // inputDisabled set to true.
                        SendAuthCodeCheckResult(false, errorMsg, true);
                    }
                    else
                    {
                        // Any other API error uses the login dialog that closes the root window on
                        // OK, instead of the inline result.
                        await ShowLoginError(errorMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                OutputErrorException("API(" + api_url + ")", ex);
                string errorMsg = _localizer["e_error_code_Error"];
                // Unexpected failures are shown inline with the input left enabled.
                SendAuthCodeCheckResult(false, errorMsg);
            }
            finally
            {
                this._logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
            // Every failure path reaches this return, so the check_authcode handler does not go on
            // to login.
            return false;
        }

        /// <summary>
        /// 認証コード確認リクエストの結果をviewに送信する
        /// </summary>
        /// <param name="isSuccess"></param>
        /// <param name="message"></param>
        /// <param name="inputDisabled"></param>
        private void SendAuthCodeCheckResult(bool isSuccess, string message = "", bool inputDisabled = false)
        {
            // The result is serialized to JSON and sent on the check_authcode_result channel. A
            // success result also ends the loading state in the view, which is why ResendAuthCode
            // sends one as well.
            var result = new ViewResultCheckAuthCode()
            {
                isSuccess = isSuccess,
                message = message,
                inputDisabled = inputDisabled
            };
            this.SendIpcLoginWindow("check_authcode_result", JsonUtility.ToJson(result));
        }

        /// <summary>
        /// 認証コードの再送信
        /// </summary>
        /// <returns></returns>
        private async Task<bool> ResendAuthCode()
        {
            const string api_url = "/api/login/authcode/sendmail";
            try
            {
                _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
                // Asks the server to mail a new code for the pending account and this device; the
                // response body is not read.
                await this._protocolRequester.Request<SendMailAuthCodeRequestModel, SendMailAuthCodeResponseModel>(api_url, new SendMailAuthCodeRequestModel()
                {
                    acc_id = _userSettingDataHelper.GetPendingAuthenticationAccId(),
                    device_id = _userSettingDataHelper.GetDeviceId()
                });
                return true;
            }
            catch (ApiException ex)
            {
                if (await CommonCheckApiExceptionAsync(ex))
                {
                    string errorStr;
                    // An expired code uses a message key specific to resending, with the generic
                    // error key as fallback.
                    if (ex.ErrorCode == ErrorCode.ExpiredLoginAuthCode)
                        errorStr = GetErrorMsg("ExpiredLoginAuthCode_sendmail", null, "e_error_code_Error");
                    else
                        errorStr = GetErrorMsg(ex.Message, null, "e_error_code_Error");

                    // Resend errors close the root window on OK, except SendMailFailed, where the
                    // dialog leaves the window open.
                    await ShowLoginError(errorStr, !(ex.ErrorCode == ErrorCode.SendMailFailed));
                }
            }
            catch (Exception ex)
            {
                OutputErrorException("API(" + api_url + ")", ex);
                // Unexpected failures show the generic error without closing the root window.
                await ShowLoginError(_localizer["e_error_code_Error"], false);
            }
            finally
            {
                // ローディング終了
                SendAuthCodeCheckResult(true);
                // The success result sent just above runs in finally, so it goes out even after an
                // error, ending the view's loading state either way; the resend handler ignores
                // the return value.
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
            return false;
        }

        /// <summary>
        /// ログインモーダル表示
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="rootWindowClose"></param>
        /// <returns></returns>
        private async Task ShowLoginError(string msg, bool rootWindowClose = true)
        {
            // Every login error is an alert parented to the login window, titled with
            // e_error_title.
            var displayInfo = new DialogDisplayInfo() {
                level = DialogLevel.Error,
                type = DialogType.Alert,
                parent = WindowType.Login,
                title = _localizer["e_error_title"],
                message = msg };
            // With rootWindowClose, the default, pressing OK closes the root window; otherwise the
            // callback does nothing and the dialog only informs.
            if (rootWindowClose)
            {
                await _windowControlHelper.ShowDialog( displayInfo, (DialogButtonSelect select) => {
                    if (select == DialogButtonSelect.OK)
                    {
                        _windowControlHelper.RootWindowClose();
                    }
                }, true);
            }
            else
            {
                await _windowControlHelper.ShowDialog( displayInfo, (DialogButtonSelect select) => { /* no process */}, true);
            }
        }

        /// <summary>
        /// 起動時の環境情報を取得し、kpiにログを送信する
        /// </summary>
        private async Task SendLauncherEnvironmentalInformation()
        {
            // Each of the five try blocks fills its part of the model separately, so one failing
            // probe does not stop the others.
            var model = new LauncherLoginLogRequestModel();
            // Counts successful blocks, not filled fields.
            int dataCount = 0;

            try
            {
                // アカウントID
                model.acc_id = _userSettingDataHelper.GetAccId();

                // ブラウザ
                model.browser = WinEnvironmentalInformation.GetDefaultBrowser();

                // 端末ID
                model.device_id = _userSettingDataHelper.GetDeviceId();

                // The first block treats three fields as one unit: if the browser lookup throws,
                // acc_id stays set, device_id stays unset, and the block is not counted.
                dataCount++;
            }
            catch (Exception ex)
            {
                this.OutputErrorException("GetLauncherEnvironmentalInformation(browser)", ex, false);
            }

            try
            {
                // OSバージョン情報
                model.OS = WinEnvironmentalInformation.GetOSName();
                dataCount++;
            }
            catch (Exception ex)
            {
                this.OutputErrorException("GetLauncherEnvironmentalInformation(OS)", ex, false);
            }

            try
            {
                // メモリ情報(Gb)
                model.memory = WinEnvironmentalInformation.GetMemoryGB();
                dataCount++;
            }
            catch (Exception ex)
            {
                this.OutputErrorException("GetLauncherEnvironmentalInformation(memory)", ex, false);
            }

            try
            {
                // CPU情報
                model.processor = WinEnvironmentalInformation.GetProcessorName();
                dataCount++;
            }
            catch (Exception ex)
            {
                this.OutputErrorException("GetLauncherEnvironmentalInformation(processor)", ex, false);
            }

            try
            {
                // グラフィックボード情報
                model.graphic_board = WinEnvironmentalInformation.GetGraphicBoardName();
                dataCount++;
            }
            catch (Exception ex)
            {
                this.OutputErrorException("GetLauncherEnvironmentalInformation(graphic_board)", ex, false);
            }

            // The log is sent if at least one block succeeded. For example, if only the OS and
            // memory probes work, dataCount is 2 and the model goes out with the other fields left
            // at their defaults.
            if (dataCount > 0)
            {
                this._logger.LogDebug("[GetLauncherEnvironmentalInformation] data => " + JsonUtility.ToJson(model));
                await SnedLauncherLoginLog(model);
            }
            else
            {
                this._logger.LogDebug("[GetLauncherEnvironmentalInformation Error] Data could not be acquired.");
            }
        }

        /// <summary>
        /// KPI ランチャーログイン時の環境情報
        /// </summary>
        /// <returns></returns>
        private async Task SnedLauncherLoginLog(LauncherLoginLogRequestModel model)
        {
            var api_url = "/api/login/log/save";
            this._logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
            try
            {
                // Runs on the background task started by LauncherLogin, so failures are only
                // logged and no dialog is shown.
                await this._protocolRequester.Request<LauncherLoginLogRequestModel, LauncherLoginLogResponseModel>(api_url, model);
            }
            catch (ApiException ex)
            {
                var commonResult = await this.CommonCheckApiExceptionAsync(ex);
                if (commonResult)
                {
                    // Logged only when the shared API check returns true; ex.Message is what gets
                    // logged as the error code.
                    this._logger.LogError("[API(" + api_url + ") Error] ErrorCode:" + ex.Message);
                }
            }
            catch (Exception ex)
            {
                OutputErrorException("API(" + api_url + ")", ex);
            }
            finally
            {
                this._logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
            return;
        }

        /// <summary>
        /// Sends a message on the given channel to the login window over Electron IPC; if GetWindow
        /// finds no login window, nothing is sent.
        /// </summary>
        private void SendIpcLoginWindow(string cannel, string msg)
        {
            var win = _windowControlHelper.GetWindow(WindowType.Login);
            if (win != null)
            {
                ElectronNET.API.Electron.IpcMain.Send(win, cannel, msg);
            }
        }
    }
}
