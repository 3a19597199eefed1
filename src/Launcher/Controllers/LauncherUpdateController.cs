/*
 * Drives the launcher's self-update from the update window. Once the window's page has loaded,
 * FirstInit asks the version API for a download URL and a SHA-256 value, downloads the file and
 * checks its hash. A blank URL with no error means there is no update. A failed query, download or
 * hash check shows an error dialog whose button handler tries to quit through the bridge service
 * and then quits the app. On success FirstInit reports over the pipe whether a launcher update was
 * downloaded, whether the force-update switch was given and which content ids were passed in; with
 * no update it then closes the window or quits. UpdateDownloadAsync streams the response into a
 * file three folders above the entry assembly, checking free space, reporting progress and
 * cancelling once 60 seconds pass without a finished chunk.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Ocean.Launcher.Models;
using Ocean.Launcher.Libraries.Helper;
using Ocean.Launcher.Resources;
using Ocean.Commons.Installer;
using System.Threading.Tasks;
using ElectronNET.API;
using System.Net.Http;
using Ocean.Commons.Client;
using System.Linq;
using Ocean.Launcher.Libraries;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Http;
using System.Reflection;
using Ocean.Launcher.ViewModels;
using System.IO;
using System.Threading;
using System.Timers;
using Ocean.Commons.Defines;
using Ocean.Commons.NamedPipe.Models;
using System.Security.Cryptography;
using NLog;

namespace Launcher.Controllers
{
    public class LauncherUpdateController : OceanController<LauncherUpdateController>
    {
        /// <summary>
        /// Interval of the inactivity timer in UpdateDownloadAsync: 60000 ms, so 60 seconds without
        /// a finished chunk cancels the pending read or write.
        /// </summary>
        private const int DownloadTimeoutMsec = 60000;
        private const int DownloadBufferSize = 1000000;

        public LauncherUpdateController(
            IStringLocalizer<SharedResource> localizer,
            IUserSettingDataHelper usHelper,
            IWindowControlHelper wcHelper,
            ILogger<LauncherUpdateController> logger,
            IProtocolRequester pReq,
            IBridgeServiceCommunicator pipe,
            ISocialDataHelper social,
            IAppHelper appHelper)
            : base(localizer, usHelper, wcHelper, pReq, pipe, logger, social, appHelper)
        {
            _logger = logger;
        }

        /// <summary>
        /// contents is a comma-separated list of content ids, passed to FirstInit unchanged.
        /// </summary>
        public IActionResult Index(string contents = null)
        {
            var model = new BaseLayoutModel();
            model.HeaderBackGroundColor = LauncherDefaultColor.BackgroundColor;
            model.HeaderFontColor = LauncherDefaultColor.FontColor;
            model.window = WindowType.Update;

            // Electronが確実に起動している事を保証するために
            // OnDidFinishLoadイベントでviewのレンダリング終了を検知する
            var window = _windowControlHelper.GetWindow(WindowType.Update);
            // Index returns the view at once; the update work starts from the Update window's
            // did-finish-load event, after the page has rendered.
            window.WebContents.OnDidFinishLoad += async () => 
            {
                await FirstInit(contents);
            };

            return View(model);
        }

        private async Task FirstInit(string contents = null)
        {
            // The quit-pause flag is cleared here and set again only at the end of the success
            // path, after the pipe request; every error path leaves it false.
            _windowControlHelper.SetAppQuitPause(false);

            List<string> contentList = new List<string>();
            if (!string.IsNullOrWhiteSpace(contents))
            {
                // For example "a,b" gives ["a", "b"]; empty entries are kept, and a null or blank
                // argument leaves the list empty.
                contentList = contents.Split(",").ToList();
            }

            _logger.LogDebug("[API] FirstInit cuids => " + string.Join("|", contentList)
                    + "---------------------------------");

            // Nothing in this method cancels this source; its token is only passed to the version
            // query and the download.
            CancellationTokenSource cancelToken = new CancellationTokenSource();

            // A blank Url with isVersionError false means the server reports no update; a failed
            // query returns blank strings with isVersionError true.
            var (sha256, Url, isVersionError) = await GetVersionInfo(cancelToken.Token);

            bool isError = false;
            bool isUpdate = false;
            if (!string.IsNullOrEmpty(Url))
            {
                // UpdateDownloadAsync returns an empty string on any failure and shows its own
                // dialogs, so an empty name skips the hash check and goes to the error branch.
                string filename = await UpdateDownloadAsync(Url, cancelToken.Token);
                // A hash mismatch deletes the file and is then treated like a failed download; a
                // failed delete is only logged.
                if (!string.IsNullOrEmpty(filename) && !VerifyFileHash(filename, sha256))
                {
                    _logger.LogError("[UpdateDownloadAsync] SHA256 mismatch : " + filename);
                    try
                    {
                        System.IO.File.Delete(filename);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "[UpdateDownloadAsync] Delete failed : " + filename);
                    }
                    filename = null;
                }
                if (!string.IsNullOrEmpty(filename))
                {
                    isUpdate = true;
                    _logger.LogDebug("[API] Download Complete : " + filename + "  ----------------------------------------");
                }
                else
                {
                    // アップデートのダウンロードに失敗した場合はエラー
                    isError = true;
                    // isError skips the update request below; this dialog's button handler tries
                    // to end the app.
                    await ShowErrorDialog(_localizer.GetString("e_update_file_error"));
                }
            }
            else if (!isVersionError)
            {
                _logger.LogDebug("Launcher no update");
            }
            else
            {
                isError = true;
                await ShowErrorDialog(_localizer.GetString("e_version_info_error"));
            }

            if (!isError)
            {
                // The force-update flag is read from the Electron command line and sent together
                // with the download result and the content ids.
                bool isForceUpdate = await Electron.App.CommandLine.HasSwitchAsync(ClientStartArgument.ForceUpdate);
                LauncherUpdateRequestModel update_model = new LauncherUpdateRequestModel();
                update_model.isLauncherUpdate = isUpdate;
                update_model.isForceUpdate = isForceUpdate;
                update_model.contents = contentList;
                // isLauncherUpdate tells the bridge service whether a verified file was
                // downloaded; with no update and no error it is false.
                _pipe.SendLauncherActionSync(update_model);
                _windowControlHelper.SetAppQuitPause(true);

                //アップデートがない場合はウィンドウを閉じる
                if (!isUpdate)
                {
                    //スタートアップメニュー起動から起動した場合は、ウィンドウを閉じるだけ
                    //通常起動はElectronアプリケーションを終了させる
                    if (_appHelper.isStratupTray()) await _windowControlHelper.CloseWindow(WindowType.Update);
                    else Electron.App.Quit();
                }
            }
            return;
        }


        /// <summary>
        /// Returns true only when the file's SHA-256 matches expected, given either as hex in any
        /// letter case or as exact Base64; a blank expected value, an unreadable file or any other
        /// exception gives false.
        /// </summary>
        private bool VerifyFileHash(string filename, string expected)
        {
            if (string.IsNullOrWhiteSpace(expected)) return false;
            try
            {
                byte[] hash;
                using (var sha = SHA256.Create())
                using (var fs = System.IO.File.OpenRead(filename))
                {
                    hash = sha.ComputeHash(fs);
                }
                // Surrounding whitespace in the expected value is ignored.
                var exp = expected.Trim();
                // BitConverter writes dash-separated upper-case hex pairs, for example bytes 0x0A
                // and 0xFF give "0A-FF", which becomes "0AFF" once the dashes are removed.
                var hex = BitConverter.ToString(hash).Replace("-", "");
                return string.Equals(hex, exp, StringComparison.OrdinalIgnoreCase)
                    || exp == Convert.ToBase64String(hash);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "[VerifyFileHash Error] " + filename);
                return false;
            }
        }

        /// <summary>
        /// Returns the hash and download URL read as Item1 and Item2 from CheckUpdateAsync, with
        /// isError false; on any exception it shows or logs the error and returns two empty strings
        /// with isError true.
        /// </summary>
        private async Task<(string SHA256,string Url,bool isError)> GetVersionInfo(CancellationToken ct)
        {
            bool isError = false;

            // The endpoint is the configured protocol connection string with /api/app/version
            // appended.
            string api_url = Ocean.Launcher.AppSettings.Values[Ocean.Launcher.AppSettings.ConnectionStringsProtocol] + "/api/app/version";
            try
            {
                _logger.LogDebug("[API] "+ api_url + " start ----------------------------------------");

                var installer = new InstallManager();
                var result = await installer.CheckUpdateAsync(api_url, ct);
                return (result.Item1, result.Item2, isError);
            }
            catch (ApiException e)
            {
                isError = true;
                // An API error becomes a debug error dialog whose text is the localized string for
                // _default_error_prefix plus the exception message.
                await _windowControlHelper.ShowDebugErrorDialog(_localizer.GetString(_default_error_prefix + e.Message));
            }
            catch (Exception e)
            {
                isError = true;
                OutputErrorException("API(" + api_url + ")", e, true);
            }
            finally
            {
                _logger.LogDebug("[API] "+ api_url + " end ----------------------------------------");
            }
            return (string.Empty,string.Empty,isError);
        }

        /// <summary>
        /// Returns the saved file path only when a 200 response was fully written; any other status
        /// and every handled failure return an empty string.
        /// </summary>
        public async Task<string> UpdateDownloadAsync(string url,CancellationToken ct)
        {
            string ret = "";

            try
            {
                _logger.LogDebug("[API] "+ url + " start ----------------------------------------");

                var current_dir_path = new FileInfo(Assembly.GetEntryAssembly().Location);
                // The target folder is three levels above the entry assembly's folder; for example
                // an assembly in A\B\C\D gives A.
                var tempPath = current_dir_path.Directory.Parent.Parent.Parent.FullName;
                _logger.LogDebug("[UpdateDownloadAsync] tempPath="+tempPath);
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }

                //domain空き容量取得(起動ディレクトリが書き込み不可の場合もあるので)
                var dinfo = new System.IO.DriveInfo(current_dir_path.Directory.Root.FullName);
                // Free space was read from the root of the assembly's drive, which is also the
                // drive of tempPath since tempPath is an ancestor folder; the file is the starter
                // app name inside tempPath.
                var filename = tempPath + "\\" + AppDefine.StarterAppName;
                _logger.LogDebug("[UpdateDownloadAsync] filename=" + filename);
                using (HttpClient httpClient = new HttpClient())
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Get, new Uri(url)))
                    {
                        // ResponseHeadersRead returns once the headers arrive, so the body is read
                        // from the stream chunk by chunk below instead of being buffered first.
                        using (var response = await httpClient.SendAsync(
                            request, HttpCompletionOption.ResponseHeadersRead))
                        {
                            try
                            {
                                // Any status other than 200 writes nothing and leaves ret empty,
                                // with no dialog.
                                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    // FileMode.Create replaces an existing file of the same name,
                                    // and FileShare.None keeps it exclusive while it is written.
                                    using (var content = response.Content)
                                    using (var stream = await content.ReadAsStreamAsync())
                                        using (var fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                                        {
                                            // The copy runs on a separate task, and
                                            // GetAwaiter().GetResult() blocks until it ends and
                                            // rethrows its exception unwrapped, so the catches
                                            // below see the original exception type.
                                            Task.Run(async () =>
                                            {
                                                //HTTP読み込み停止用
                                                CancellationToken cts = new CancellationToken();
                                                //タイムアウト用キャンセルトークン生成
                                                CancellationTokenSource timeoutCancel = new CancellationTokenSource();
                                                //HTTP読みこみ用キャンセルトークン(外部から指定されたキャンセルトークンか、タイムアウトした場合に発火する)
                                                CancellationTokenSource cancelCopyTo = CancellationTokenSource.CreateLinkedTokenSource(cts,timeoutCancel.Token);
                                                // cts is a default token that never signals, so the
                                                // linked token is cancelled only by timeoutCancel
                                                // when the timer elapses.
                                                using (System.Timers.Timer readTimer = new System.Timers.Timer())
                                                {
                                                    readTimer.Interval = DownloadTimeoutMsec;
                                                    readTimer.Elapsed += (object sender,ElapsedEventArgs e) =>
                                                    {
                                                        //HTTP読み込みタイムアウト用タイマーエレープス
                                                        //60秒スパンでタイムアウト発火
                                                        timeoutCancel.Cancel();
                                                    };
                                                    // The timer starts before the free-space check; a
                                                    // missing Content-Length makes totalBytes null, and
                                                    // a comparison with null is false, so the space
                                                    // check then passes.
                                                    readTimer.Start();
                                                    //最終受信バイト数
                                                    long? totalBytes = content.Headers.ContentLength;
                                                    //ドメインの空き容量
                                                    if (dinfo.AvailableFreeSpace < totalBytes)
                                                    {
                                                        // After this dialog the IOException reaches the
                                                        // IOException catch below, which shows the
                                                        // download-error dialog as well.
                                                        await ShowErrorDialog(_localizer.GetString("e_free_space_error"));
                                                        // The download stops here; ret stays empty.
                                                        throw new IOException(_localizer.GetString("e_free_space_error"));
                                                    }


                                                    int bytesRead = 0;
                                                    int totalBytesRead = 0;
                                                    // The read buffer is 104857600 bytes, that is 100 ×
                                                    // 1024 × 1024; each read fills at most that much.
                                                    byte[] buffer = new byte[104857600];

                                                    // The update window is looked up once and receives
                                                    // every progress and completion message.
                                                    var updateWindow = _windowControlHelper.GetWindow(WindowType.Update);
                                                    do
                                                    {
                                                        // A timeout cancels this read with a
                                                        // TaskCanceledException, which the catch below
                                                        // reports.
                                                        bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, cancelCopyTo.Token);
                                                        // A read of 0 bytes marks the end of the stream and
                                                        // ends the loop.
                                                        if (bytesRead > 0)
                                                        {
                                                            
                                                            try {
                                                                // The write uses the same linked token, so a timeout
                                                                // can also cancel a write.
                                                                await fileStream.WriteAsync(buffer, 0, bytesRead,cancelCopyTo.Token);
                                                                
                                                            }catch(IOException e) {
                                                                //このexceptionが起きた場合起動できないので切断させる
                                                                await ShowErrorDialog(_localizer.GetString("e_file_save_error"),e);
                                                                // Rethrowing sends the error on to the outer
                                                                // IOException catch, so ret stays empty.
                                                                throw;
                                                            }
                                                            //受信量の監視はContent-Lengthに依存
                                                            totalBytesRead += bytesRead;
                                                            // download-progress carries the running byte count
                                                            // and the Content-Length, which may be null; for
                                                            // example chunks of 400 and 600 bytes of a 1000-byte
                                                            // body send 400 and then 1000, each with 1000.
                                                            ElectronNET.API.Electron.IpcMain.Send(updateWindow, "download-progress", totalBytesRead, totalBytes);
                                                            // Restarting the timer after each chunk makes the
                                                            // 60-second limit apply to the gap between chunks,
                                                            // not to the whole download.
                                                            readTimer.Stop();
                                                            readTimer.Start();
                                                        }
                                                    } while (bytesRead > 0);
                                                    // Sent only when the loop ends normally; a cancelled
                                                    // or failed copy skips it.
                                                    ElectronNET.API.Electron.IpcMain.Send(updateWindow, "download-complete");
                                                }

                                            }).GetAwaiter().GetResult();
                                        }
                                    // Reached only when the copy task finished without an
                                    // exception.
                                    ret = filename;
                                }

                            }
                            catch (HttpRequestException e)
                            {
                                // Each of these three catches shows the download-error dialog;
                                // other exceptions go to the outer catch, which reports them
                                // through OutputErrorException.
                                await ShowErrorDialog(_localizer.GetString("e_file_download_error"), e);
                            }
                            catch (IOException e)
                            {
                                await ShowErrorDialog(_localizer.GetString("e_file_download_error"), e);
                            }
                            catch (TaskCanceledException e)
                            {
                                await ShowErrorDialog(_localizer.GetString("e_file_download_error"), e);
                            }

                        }
                    }
                }

            }
            catch (Exception e)
            {
                OutputErrorException("API(" + url + ")", e, true);
            }
            finally
            {
                _logger.LogDebug("[API] "+ url + " end ----------------------------------------");
            }
            return ret;
        }

        /// <summary>
        /// Logs msg, with the exception when one is given, then shows an error alert on the update
        /// window whose button handler tries to end the app.
        /// </summary>
        private async Task ShowErrorDialog(string msg, Exception e = null)
        {
            if (e != null)
            {
                _logger.LogError(e, "[LauncherUpdate Error] " + msg);
            }
            else
            {
                _logger.LogError("[LauncherUpdate Error] " + msg);
            }
            var dialoginfo = new DialogDisplayInfo
            {
                level = DialogLevel.Error,
                type = DialogType.Alert,
                parent = WindowType.Update,
                title = _localizer["e_error_title"],
                message = msg
            };

            await _windowControlHelper.ShowDialog(dialoginfo, async (Ocean.Launcher.Models.DialogButtonSelect select) =>
            {
                try
                {
                    // The bridge service is asked to quit first, before the app itself quits.
                    _pipe.SendLauncherActionSync(new LauncherActionBaseModel { launcher_action = LauncherAction.Quit });
                }
                catch (BsException be)
                {
                    //プロセスが起動状態の場合は復帰をトライして終了を諦める
                    bool isSurvival = await CommonCheckBsExceptionAsync(be);
                    // When the BsException check returns false the handler returns and the app
                    // keeps running; when it returns true the app quits below.
                    if (!isSurvival) return;
                }
                catch (Exception)
                {
                    //プロセス起動中のエラーを無視して終了
                }
                // Reached after a successful quit request, after a true BsException check, or
                // after any other exception, which is ignored.
                Electron.App.Quit();
                return;
            },
            false);
            return;
        }
    }
}
