/*
 * Drives the content login flow. Index asks the API server for an access URL for the given cuid,
 * waits for the content login window to exist, opens a login child window on that URL and watches
 * its page loads. When a loaded page's URL starts with the redirect_uri taken from the access URL,
 * CheckContentLoginState asks the API for the login state using the access token, sends a login
 * log and passes the returned code to the BridgeService over the pipe. A successful hand-off
 * closes the content login window directly; errors end in a dialog whose button callback closes
 * it.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using ElectronNET.API;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Ocean.Commons.Client;
using Ocean.Commons.Defines;
using Ocean.Commons.Models;
using Ocean.Commons.NamedPipe;
using Ocean.Commons.NamedPipe.Models;
using Ocean.Launcher.Libraries;
using Ocean.Launcher.Libraries.Helper;
using Ocean.Launcher.Models;
using Ocean.Launcher.Resources;
using Ocean.Launcher.ViewModels;

namespace Launcher.Controllers
{
    public class ContentLoginController : OceanController<ContentLoginController>
    {
        /// <summary>
        /// Window type that is searched for, closed and used as the dialog parent throughout the
        /// flow; it is also set on the layout model so the view knows which window it renders in.
        /// </summary>
        private static readonly WindowType _contentLoginWindowType = WindowType.ContentLogin;
        private ISignalControlHelper _signal;
        private IWebHostEnvironment _environment;
        /// <summary>
        /// Passed as the fallback key to GetErrorMsg, and used directly when the child window setup
        /// or the BridgeService hand-off fails.
        /// </summary>
        private readonly string _login_default_error_key = "e_error_code_LoginFailed"; // 汎用エラーキー

        public ContentLoginController(IStringLocalizer<SharedResource> localizer, IUserSettingDataHelper usHelper, IWindowControlHelper wHelper, IProtocolRequester pReq, ILogger<ContentLoginController> logger, IBridgeServiceCommunicator communicator, ISignalControlHelper signal, ISocialDataHelper social, IWebHostEnvironment environment, IAppHelper appHelper)
            : base(localizer, usHelper, wHelper, pReq, communicator, logger, social, appHelper)
        {
            _logger            = logger;
            _signal            = signal;
            _environment       = environment;

            _logger.LogDebug("ContentLoginController constructor");
        }

        /// <summary>
        /// Returns BadRequest only when no usable access URL comes back. A null model covers
        /// maintenance and API errors, which GetContentAccessUrl has already reported. Otherwise
        /// the login view is returned even if the window wait or the child window setup fails,
        /// because those paths only log or show a dialog.
        /// </summary>
        public async Task<IActionResult> Index(string cuid)
        {
            _logger.LogDebug("ContentLoginController Index");

            // コンテンツログインで使用する値を認証IFrameに埋め込む
            ViewBag.authCodeConfirm   = false;
            ViewBag.isOceanLogin      = false;

            // ApiServerからAccessUrlの取得
            var model = await GetContentAccessUrl(cuid);
            
            if((model != null) && !string.IsNullOrEmpty(model.access_url))
            {
                _logger.LogDebug("[GetContentAccessUrl] Success");

                ViewBag.LoginIframeUrl = model.access_url;

                // リクエスト中のアクセストークン
                var comp_url = default(string);
                // The token and cuid are captured by the load handler below and used later for the
                // state check, so they come from this same response and request.
                var token = model.access_token;
                BrowserWindow cw;    

                // ContentLogin Window 無い場合
                BrowserWindow targetWindow = null;
                // Polls for the content login window up to five times, 200 ms apart, and
                // exceptions from GetWindow count as not found. After a fifth miss the delay still
                // runs and count ends at 6, so the wait tops out near one second. In that case no
                // child window is created, but the view is still returned.
                var count = 1;
                while((targetWindow == null) && (count <= 5))
                {
                    try
                    {
                        _logger.LogDebug("[ContentLogin Strart] count => " + count.ToString());
                        targetWindow = _windowControlHelper.GetWindow(_contentLoginWindowType);
                    }
                    catch (Exception)
                    {
                    }
                    if (targetWindow == null)
                    {
                        await Task.Delay(200);
                        ++count;
                    }
                }
                if (targetWindow != null)
                {
                    _logger.LogDebug("[ContentLogin Strart success] count => " + count.ToString());

                    // Every finished load in this child window, including redirects inside it,
                    // runs the handler attached below, so the state check can run more than once.
                    cw = await _windowControlHelper.CreateLoginChildWindow(model.access_url, true);
                    
                    try
                    {
                        Uri uri = new System.Uri(model.access_url);
                        NameValueCollection query = System.Web.HttpUtility.ParseQueryString(uri.Query);
                        // Reaching redirect_uri is the signal to query the login state. If the
                        // query lacks it, comp_url is null, Replace throws, and the catch below
                        // shows the generic error dialog.
                        comp_url = query.Get("redirect_uri");
                        
                        comp_url = comp_url.Replace("https", "");
                        comp_url = comp_url.Replace("http", "");

                        _logger.LogDebug("[ContentLoginChildWindow] compUrl => " + comp_url);

                        cw.WebContents.OnDidFinishLoad += async () =>
                        {
                            try
                            {
                                // Loaded URLs go through the same stripping so both sides compare
                                // alike. Any exception in this handler is logged and shown with
                                // the generic message, parented to the inner login window.
                                var url = await cw.WebContents.GetUrl();
                                url = url.Replace("https", "");
                                url = url.Replace("http", "");

                                _logger.LogDebug($"[ContentLoginChildWindow] compUrl => {comp_url} | {url} match => {url.StartsWith(comp_url)}");

                                // A prefix match, so query strings appended after the redirect
                                // path still count as arriving.
                                if (url.StartsWith(comp_url))
                                {
                                    await CheckContentLoginState(cuid, token);
                                }
                            }
                            catch(Exception ex)
                            {
                                _logger.LogError(ex, "[ContentLoginChildWindow OnDidFinishLoad Error]");

                                var errMsg = _localizer.GetString(_login_default_error_key);
                                await ShowLoginError(errMsg, true);
                            }
                        };
                    }
                    catch(Exception ex)
                    {
                        _logger.LogError(ex, "[ContentLoginChildWindow Error]");

                        var errMsg = _localizer.GetString(_login_default_error_key);
                        await ShowLoginError(errMsg, true);
                    }
                }

            }
            else
            {
                // With no access URL there is nothing to show, so the content login window is
                // closed before answering BadRequest.
                await _windowControlHelper.CloseWindow(_contentLoginWindowType);
                ViewBag.LoginIframeUrl   = null;
                return BadRequest();
            }
            BaseLayoutModel baseLayoutModel = new BaseLayoutModel();

            baseLayoutModel.HeaderBackGroundColor = LauncherDefaultColor.BackgroundColor;
            baseLayoutModel.HeaderFontColor = LauncherDefaultColor.FontColor;

            baseLayoutModel.window = _contentLoginWindowType;

            return View("Views/Login/Index.cshtml", baseLayoutModel);
        }

        /// <summary>
        /// コンテンツログインで取得できたアクセスURLから所定のクエリが存在するかを確認する
        /// </summary>
        /// <param name="cuid"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        private async Task CheckContentLoginState(string cuid, string accessToken)
        {
            // The checks run in order. Authentication failure closes the window silently, an error
            // code becomes a dialog, and a cuid other than the one this window was opened for is
            // ignored. Only after that is the log sent and the code handed to the BridgeService.
            // errorMsg stays empty on every path that has already finished inside the try, so the
            // final check shows a dialog only for caught exceptions.
            var errorMsg = string.Empty;

            try
            {
                // 認証状態の取得リクエストを投げるページが読み込まれた場合
                // ApiServerからログイン状態を取得する
                var response = await GetContentLoginState(accessToken);

                // 認証失敗の場合はウィンドウを閉じて終了
                if(response.login_state == LoginState.AuthenticationFailure)
                {
                    await _windowControlHelper.CloseWindow(_contentLoginWindowType);
                    return;
                }
                // エラーが存在しているか
                if(response.error_code != BaseError.None)
                {
                    // エラーが存在している場合はUI表示
                    errorMsg = GetErrorMsg(response.error_code.ToString(), null, _login_default_error_key);
                }

                // エラー判定
                if(!string.IsNullOrWhiteSpace(errorMsg))
                {
                    await ShowLoginError(errorMsg, true);
                    return;
                }
                else
                {
                    // [DRAGONOCEANS-8569]
                    // 取得したCuidと現在起動中のwebページのCuidを比較して正しいwebページか確認する
                    // このif文で判断できるので、launcher(ErrorControllar)での無限ループは起こらないと思われる
                    if(response.cuid != cuid)
                    {
                        // On a mismatch it returns without closing any window or showing a dialog.
                        return;
                    }

                    // ログ送信
                    await SendLogContentLogin(response.cuid);

                    // BsContentLoginCcompletedRequestのリクエスト処理
                    if(await BsContentLoginCcompletedRequest(response.cuid, response.code))
                    {
                        // 成功時ウィンドウを閉じる
                        _logger.LogDebug("[CONTENT LOGIN] success cuid => " + cuid);
                        await _windowControlHelper.CloseWindow(_contentLoginWindowType);
                    }
                    else
                    {
                        // The hand-off reports failure only as false, and its exception has
                        // already been handled or logged, so the generic message is shown here.
                        errorMsg = _localizer.GetString(_login_default_error_key);
                        await ShowLoginError(errorMsg, true);
                        return;
                    }
                }
            }
            catch(ApiException apiEx)
            {
                // 共通処理
                if(!await CommonCheckApiExceptionAsync(apiEx))
                {
                    // When the common API error handling returns false, no login dialog is shown.
                    return;
                }

                // Otherwise the exception message is mapped to a localized message, falling back
                // to the generic key.
                errorMsg = GetErrorMsg(apiEx.Message, null, _login_default_error_key);
            }
            catch(Exception)
            {
                // Any other exception gets the message for the generic key.
                errorMsg = GetErrorMsg(_login_default_error_key);
            }

            if(!string.IsNullOrEmpty(errorMsg))
            {
                await ShowLoginError(errorMsg, true);
            }
        }

        /// <summary>
        /// アクセスキーを元に認証状態を取得する
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task<GetContentLoginStateResponseModel> GetContentLoginState(string token)
        {
            // Sends the access token to the login state endpoint and returns the response. Both
            // catch blocks rethrow unchanged, so every failure reaches CheckContentLoginState, and
            // the finally block logs the end marker either way.
            const string api_url = "/api/content/login/state";

            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
            try
            {
                // request
                var req = new GetContentLoginStateRequestModel
                {
                    access_token = token
                };

                // send request
                var res = await _protocolRequester.Request<GetContentLoginStateRequestModel, GetContentLoginStateResponseModel>(api_url, req);
                return res;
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
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
        }

        /// <summary>
        /// ContentLoginCcompletedRequest:BridgeService送信処理
        /// </summary>
        /// <param name="cuid"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        private async Task<bool> BsContentLoginCcompletedRequest(string cuid, string code)
        {
            // Stores the login code in user settings before sending, so it stays stored even if
            // the pipe send fails. The request also carries the start parameters saved for this
            // cuid. Returns true only when SendLauncherAction completes without throwing; its
            // response is not inspected.
            var typename = typeof(ContentLoginCcompletedRequestModel).Name;
            _logger.LogDebug("[BridgeService] send " + typename + " start ----------------------------------------");

            try
            {
                // BrideServiceの為にCodeを保存しておく
                _userSettingDataHelper.SetContentLoginCode(cuid, code);

                var request = new ContentLoginCcompletedRequestModel
                {
                    cuid = cuid,
                    code = code,
                    start_params = _userSettingDataHelper.GetContentStartParams(cuid),
                };

                await _pipe.SendLauncherAction<ContentLoginCcompletedRequestModel, LauncherActionResponseModel>(request);

                return true;
            }
            catch (BsException bsEx)
            {
                // BridgeService errors go to the common handler, and the method then falls through
                // to return false.
                await CommonCheckBsExceptionAsync(bsEx);
            }
            catch (Exception ex)
            {
                OutputErrorException("BridgeService(" + typename + ")", ex, false);
            }
            finally
            {
                _logger.LogDebug("[BridgeService] send " + typename + " end ------------------------------------------");
            }

            return false;
        }

        /// <summary>
        /// ApiServerからアクセスURLを取得する
        /// </summary>
        /// <returns></returns>
        private async Task<GetContentAccessUrlResponseModel> GetContentAccessUrl(string cuid)
        {
            // Requests the access URL for this account and cuid, including the auto login setting.
            // Returns null in three cases, each already reported: content maintenance shows the
            // maintenance dialog; an API error shows a login error unless the common handler
            // returns false; any other exception shows the access URL failure message. Index turns
            // null into BadRequest.
            const string api_url = "/api/content/login/url";

            try
            {
                _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");

                var req = new GetContentAccessUrlRequestModel()
                {
                    acc_id= _userSettingDataHelper.GetAccId(),
                    cuid = cuid,
                    auto_login = _userSettingDataHelper.GetSettingsAutoLogin()
                };

                var res = await _protocolRequester.Request<GetContentAccessUrlRequestModel, GetContentAccessUrlResponseModel>(api_url, req);

                _logger.LogDebug($"[API] {api_url} url => {res.access_url} is_maintenance => {res.is_maintenance}");
                // コンテントのメンテナンス確認
                if(res.is_maintenance)
                {
                    // コンテンツメンテナンス通知ダイアログを表示
                    await _appHelper.ShowContentMaintenaceDialog(cuid);
                    return null;
                }

                return res;
            }
            catch (ApiException apiEx)
            {
                // 共通処理
                if(!await CommonCheckApiExceptionAsync(apiEx))
                {
                    return null;
                }
                // エラーメッセージから表示メッセージを作る
                var errMsg = GetErrorMsg(apiEx.Message, null, _login_default_error_key);
                // inner is false here, so the dialog is parented to the content login window
                // itself.
                await ShowLoginError(errMsg);
                return null;
            }
            catch (Exception ex)
            {
                OutputErrorException("API(" + api_url + ")", ex, true);
                var errMsg = _localizer.GetString("e_login_error_AccessUrlFailure");
                await ShowLoginError(errMsg);
                return null;
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
        }

        /// <summary>
        /// Apiサーバー
        /// [POST] /api/content/login/log/save
        /// SDK連携コンテンツログイン画面送信
        /// </summary>
        /// <returns></returns>
        private async Task SendLogContentLogin(string cuid)
        {
            // Records the content login on the API server. Failures are logged and swallowed so
            // the BridgeService hand-off still runs afterwards. An API error is logged here only
            // when the common handler returns true.
            const string api_url = "/api/content/login/log/save";

            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");

            try
            {
                var acc_id = _userSettingDataHelper.GetAccId();

                // request
                var req = new Ocean.Commons.Models.Protocols.ContentLoginLogRequestModel
                {
                    content_unique_id   = cuid,
                    acc_id              = acc_id
                };

                // send request
                await _protocolRequester.Request<Ocean.Commons.Models.Protocols.ContentLoginLogRequestModel, Ocean.Commons.Models.Protocols.ContentLoginLogResponseModel>(api_url, req);

                _logger.LogDebug("[API] " + api_url + " success");
            }
            catch (ApiException apiEx)
            {
                // 共通処理
                var isErrorOut = await CommonCheckApiExceptionAsync(apiEx);
                if (isErrorOut)
                {
                    _logger.LogError("[API(" + api_url + ") Error] ErrorCode:" + apiEx.Message);
                }
            }
            catch (Exception ex)
            {
                OutputErrorException("API(" + api_url + ")", ex, true);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
        }

    /// <summary>
        /// ログイン失敗のアラートダイアログを表示する
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private async Task ShowLoginError(string msg, bool inner=false)
        {
            // The parent is the inner login window when inner is true, otherwise the content login
            // window. Whichever button is chosen, the callback closes the content login window on
            // a background task without awaiting it, so once the dialog is answered that window is
            // closed.
            await _windowControlHelper.ShowDialog(new DialogDisplayInfo
            {
                level   = DialogLevel.Error,
                type    = DialogType.Alert,
                parent = inner ? WindowType.LoginInner : _contentLoginWindowType,
                title = _localizer.GetString("e_error_title"),
                message = msg
            }, (DialogButtonSelect select)=>{
                    // ログイン失敗のウィンドウ解釈ならログイン画面も終了する
                    Task.Run(()=>{
                        return _windowControlHelper.CloseWindow(_contentLoginWindowType);
                    });
                }
            );
        }
    }
}
