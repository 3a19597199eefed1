/*
 * Serves the launcher's home and settings pages and handles the named UI events that the Electron
 * page sends. Index builds the HomeModel and registers every handler through ElectronEventBind. It
 * then waits for the main window and runs FirstInit after the window's first page load; FirstInit
 * loads the content list, profile, avatars and shop in turn and then sends "init_complete".
 * Handlers use two back ends: HTTP API calls through _protocolRequester, and request models sent
 * through _pipe.SendLauncherAction. Fetched data is cached in _userSettingDataHelper and
 * _socialDataHelper and pushed to the page as JSON over IPC channels whose names usually differ
 * from the request events; failures go through CommonCheckApiExceptionAsync or
 * CommonCheckBsExceptionAsync, which decide whether a handler goes on to its own dialog, or
 * through OutputErrorException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ElectronNET.API;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Ocean.Commons;
using Ocean.Commons.Client;
using Ocean.Commons.Defines;
using Ocean.Commons.Models.Protocols;
using Ocean.Commons.Models.Protocols.Social;
using Ocean.Commons.NamedPipe.Models;
using Ocean.Launcher.Libraries;
using Ocean.Launcher.Libraries.Helper;
using Ocean.Launcher.Models;
using Ocean.Launcher.Resources;
using Ocean.Launcher.ViewModels;
using ContentInfo = Ocean.Launcher.Libraries.Helper.ContentInfo;
using FriendType = Ocean.Commons.Defines.FriendType;


namespace Launcher.Controllers
{
    /// <summary>
    /// _logger, _pipe, _protocolRequester, _userSettingDataHelper, _windowControlHelper,
    /// _socialDataHelper, _appHelper, _localizer, OnUiEvent and the error helpers are not declared
    /// in this class and come from OceanController&lt;HomeController&gt;; the constructor passes
    /// the injected services to it.
    /// </summary>
    public class HomeController : OceanController<HomeController>
    {
        /// <summary>
        /// Hub sender used only by UpdateProfile and UpdateComunityState; it is assigned once in
        /// the constructor.
        /// </summary>
        private ISignalControlHelper _signal;

        #region Electron Event & IPC



        // Electron event bind
        private void ElectronEventBindContent()
        {


            /////////////////////////////////////////////////////////////////////////////
            // IPC （イベント別添付ファイル？）
            /////////////////////////////////////////////////////////////////////////////
            // インストール情報表示
            OnUiEvent("open_install_window", async args =>
           {
               // Handler for "open_install_window", where args is a cuid. It asks the pipe whether
               // an interrupted installation exists for that cuid. If one exists, a confirm dialog
               // decides between resuming it and opening a fresh install window; if none exists,
               // the install window opens directly. The start and end debug lines bracket the
               // whole exchange because the finally block runs on every path.
               _logger.LogDebug("[BridgeService] send ContactInterruptRequest start ----------------------------------------");
               try
               {
                   ContactInterruptResponseModel contactInterruptResponse;
                   try
                   {
                       // 指定コンテンツの中断されたインストール情報が来てるか確認
                       string cuid = (string)args;
                       // The cast throws InvalidCastException when the page sends something other
                       // than a string, and that lands in the general catch below.
                       contactInterruptResponse = await _pipe.SendLauncherAction<ContactInterruptRequestModel, ContactInterruptResponseModel>(new ContactInterruptRequestModel { cuid = cuid});

                       if( contactInterruptResponse.isInterruptInfo)
                       {

                       // 中断されたインストールがる
                       await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                       {
                           title = _localizer.GetString("c_confirm"),
                           message = _localizer.GetString("c_content_ContactInterrupt_confirm"),
                           type = DialogType.Confirm,
                           level = DialogLevel.Info,
                           parent = WindowType.Main
                       }, select =>
                       {

                        // ダイアログ結果
                        switch (select)
                           {
                               // Ok resumes the install by sending the same cuid with resumption =
                               // true. This runs inside Task.Run, so the dialog callback returns
                               // at once instead of waiting on the pipe.
                               case DialogButtonSelect.Ok:
                                // 中断インストールのを途中から続ける
                                Task.Run(async () =>
                                   {

                                       await BsRequest(new ContentInstallRequestModel { cuid = cuid, resumption = true});
                                   });
                                   break;
                               // Every button other than Ok lands here, including Cancel, so
                               // declining the resume opens a new install window rather than doing
                               // nothing.
                               default:
                                // 新規インストール
                                _logger.LogInformation("インストール中断後非再開");
                                   Task.Run(async () =>
                                   {
                                       try
                                       {
                                           await _windowControlHelper.CreateInstallWindow(cuid);
                                       }
                                       catch (Exception e)
                                       {
                                           // This work runs in a Task.Run that nothing awaits, so
                                           // without this catch a failure in CreateInstallWindow
                                           // would never reach the outer catch blocks.
                                           OutputErrorException("open_install_window", e, true);
                                       }

                                   });

                                   break;
                           }
                       }, true);
                       }else{

                       // 中断されたインストール情報がない
                       await _windowControlHelper.CreateInstallWindow(cuid);
                       }
                   }
                catch (BsException be)
                   {
                       // 共通エラー処理
                       await CommonCheckBsExceptionAsync(be);
                   }
                   catch (Exception e)
                   {
                       // A BsException from the interrupt query is handled above by the shared
                       // check. Anything else is logged here with isCheckErrorCount set, including
                       // a bad cast of args.
                       OutputErrorException("ContactInterruptRequest Error", e, true);
                   }

               }
               finally
               {
                   _logger.LogDebug("[BridgeService] send ContactInterruptRequest end ------------------------------------------");
               }
           });


            /////////////////////////////////////////////////////////////////////////////
            // ログイン
            OnUiEvent("content_login_instruction", async args =>{
                // Handler for "content_login_instruction", where args is a cuid. It first requires
                // cached content info with a non-blank icon_url, then a completed terms agreement,
                // and only then branches on login_type. SSO gets a code from the API and hands it
                // to the pipe; V2 and V3 open a dedicated login window; any other login type does
                // nothing.
                try{

                    // 指定CUIDのログイン情報から取得
                    string cuid = (string)args;
                    ContentInfo contentInfo = _userSettingDataHelper.GetContentInfo(cuid);

                    // ログイン情報チェック
                    if (contentInfo == null || string.IsNullOrWhiteSpace(contentInfo.icon_url))
                    {
                        // Only whether contentInfo was found is logged, as true or false, not any
                        // of its fields.
                        _logger.LogError($"[content_login_instruction Error] Lack of information.  cuid => {cuid} contentInfo={contentInfo != null}" );
                        await _ShowContentError(_localizer.GetString("e_content_operetion_error_FailedRequest"), false);
                        return;
                    }

                    // ログイン規約同意チェック
                    if (_userSettingDataHelper.CheckNeedContentTermsAgree(cuid))
                    {
                        // Instead of logging in, the handler opens the terms window and returns.
                        // ShowContentTerms is async void, so the return happens without waiting
                        // for the window. For example, cuid "abc" gives the query "cuid=abc".
                        ShowContentTerms($"cuid={cuid}");
                        return;
                    }




                    if (contentInfo.login_type == LoginType.SSO)
                    {
                        // Ocean認証の場合

                        // Ocean認証code取得
                        string code = await GetOceanAuthCode(cuid);
                        // GetOceanAuthCode returns null only after it has shown its own
                        // maintenance or failure dialog (or after the shared check stopped
                        // processing), so returning quietly here avoids a second dialog.
                        if (string.IsNullOrWhiteSpace(code))
                        {
                            // 取得できない場合は何もしない
                            return;
                        }

                        // BSへログイン情報渡す
                        bool resBool = await BsContentLoginCcompletedRequest(cuid, code);

                        // ログイン成功のログ送信
                        if (resBool)
                        {
                            // The pipe result only decides this debug line; SendLogContentLogin
                            // below runs whether or not the pipe accepted the code.
                            _logger.LogDebug($"[Content Login] success cuid => { cuid }");
                        }
                        await SendLogContentLogin(cuid);

                    }
                    else if (contentInfo.login_type == LoginType.V2 || contentInfo.login_type == LoginType.V3){
                        // VRC認証の場合

                        // Oceanビルドでそのままだと→Error: You must provide an `loadURL` and a `windowOpenHandler` option.って出る
                        await _windowControlHelper.CreateContentLoginWindow(cuid);

                    }


                }catch (Exception e){
                    // This catch gets anything the helper methods do not handle themselves, such
                    // as a failed cast of args or a window creation error.
                    OutputErrorException("show_content_login", e, true);
                }
            });


            // ブラウザゲームを開く
            // contentInfo.cuidを送ってる
            OnUiEvent("browser_title_play", async args =>
            {
                // Handler for "browser_title_play", where args is a cuid. The launch log is saved
                // in the background while the cached execute_url opens through the operating
                // system's default handler. When the content is not in the cached list, only a
                // debug error dialog appears.
                try
                {
                    // URL取得
                    ContentInfo content = _userSettingDataHelper.GetContentInfo((string)args);
                    if (content != null){
                        // This task is not awaited, so opening the browser does not wait for the
                        // log request, and an exception from that request would not reach the
                        // catch below.
                        Task.Run(async () =>
                       {
                           await _appHelper.RequestBrowserTitleRequestContentExecuteLogSave(content.cuid);
                        });


                        await Electron.Shell.OpenExternalAsync(content.execute_url);

                        _logger.LogDebug("[browser title play] URL => " + content.execute_url);

                    }else{
                        await _windowControlHelper.ShowDebugErrorDialog(
                        $"コンテンツ情報取得失敗:{args}",WindowType.Main
                        );
                    }
                }
                catch (Exception e)
                {
                    OutputErrorException("browser_title_play", e, true);
                }
            });




            // コンテンツ一覧取得
            // // Game,new / A-Z
            OnUiEvent("get_content_list", async _ =>
            {
                // The (success, release date) tuple is discarded here; only FirstInit looks at it.
                await GetContentList();
            });

            // コンテンツタブ取得
            OnUiEvent("get_content_tabs", args =>
            {
                // GetContentTabs is async void, so this handler returns before the API call
                // finishes; the result arrives later on "update_content_tab".
                GetContentTabs((string)args);
            });



            // タイトルページ-下の黒い部分の表示
            OnUiEvent("get_content_options", async args =>{

                // cuid確認
                string cuid = (string)args;
                // GetContentOptions refreshes settings through the pipe before reading the cached
                // option. The result may be null and is still sent, paired with the requested
                // cuid.
                InstallationInfo options = await GetContentOptions(cuid);

                ContentOptionResult resultModel = new ContentOptionResult()
                {
                    cuid = cuid,
                    options = options
                };
                string resultJson = JsonUtility.SerializeToString(resultModel);
                // Like most handlers here, the reply uses its own channel name, separate from the
                // request event.
                SendIpcMainWindow("update_content_options", resultJson);
            });





            // コンテンツ状態取得
            OnUiEvent("bs_get_content_state", args =>
            {
                // State requests are skipped when the window helper reports polling paused or the
                // app helper says pipe access is stopped, and no reply is sent in that case.
                if(_windowControlHelper.IsPolingPause() || _appHelper.IsStopBrigeServiceAccess())
                    return;


                // BsGetContentState is async void, so the handler returns immediately and the
                // state arrives later on "update_content_state".
                BsGetContentState((string)args);
            });


            //アップデート開始
            OnUiEvent("bs_content_update", async args => {
                // アップデートダウンロードが始まったら一回こちらにも通知する
                var res_send = new ContentStateResultModel()
                {
                    cuid = (string)args,
                    content_state = ContentState.UpdateDownloading,
                    caption = _localizer.GetString("l_dl_wait"),
                    is_waiting = true
                };
                // The waiting state is pushed to the page before the update request goes out, so
                // the page shows UpdateDownloading with the "l_dl_wait" caption even while the
                // pipe is slow. ContentsChangePause uses the same "content_update_start" channel
                // with is_canceling instead of is_waiting.
                SendIpcMainWindow("content_update_start", JsonUtility.ToJson(res_send));


                // BsRequest handles its own errors, so this handler needs no try/catch.
                var model = new ContentUpdateRequestModel
                {
                    cuid = (string)args
                };

                // アップデート後に自動起動はしない
                await BsRequest(model);

            });

            // コンテンツ起動
            OnUiEvent("bs_content_play", async args => {

                // The cast happens in this log line, so an args value that is not a string throws
                // before the JSON is read.
                _logger.LogInformation("bs_content_play " + (string)args);
                // args is JSON carrying cuid and from_shortcut, and from_shortcut is passed on as
                // isFromShortcut.
                ContentPlayItem item = JsonUtility.ToObj<ContentPlayItem>(args.ToString());

                // The default content is set before the play request, so the next Index call
                // without a cuid opens on this title (Index reads it through GetDefaultContent)
                // even if the launch then fails.
                await Task.Run(async () =>
                {
                    try
                    {
                        // 起動コンテンツをデフォルトに設定
                        _userSettingDataHelper.SetDefaultContent(item.cuid);

                        var model = new ContentPlayRequestModel
                        {
                            cuid = item.cuid,
                            isFromShortcut = item.from_shortcut
                        };

                        // BsRequest reports pipe failures itself, through
                        // CommonCheckBsExceptionAsync or OutputErrorException.
                        await BsRequest(model);

                    }

                    catch (BsException be)
                    {




                        // 共通エラー処理
                        await _appHelper.CommonCheckBsExceptionAsync(be);

                        return;
                    }
                });
            });

            #region コンテンツ停止処理

            // ダウンロード中の停止通知
            OnUiEvent("send_content_change_pause_install", async args =>
            {
                try
                {
                    // The pause handlers here share ContentsChangePause. args is a cuid, the
                    // resource key picks the confirm text, and the state is what the page shows
                    // while cancelling. For example, confirming during an install sends Installing
                    // with is_canceling = true to the page and then a
                    // ContentChangePauseRequestModel to the pipe.
                    await ContentsChangePause(args, "c_content_change_pause_install", ContentState.Installing);
                }
                catch (Exception e)
                {
                    OutputErrorException("send_content_change_pause_install", e, true);
                }

            });
            // アップデート中の停止通知
            OnUiEvent("send_content_change_pause_update", async args =>
            {
                try
                {
                    await ContentsChangePause(args, "c_content_change_pause_update", ContentState.Updating);
                }
                catch (Exception e)
                {
                    OutputErrorException("send_content_change_pause_update", e, true);
                }

            });
            // アンインストール準備中の停止通知
            OnUiEvent("send_content_change_pause_preparing_uninstall", async args =>
            {
                try
                {
                    // Preparing an uninstall is paused under the UnInstalling state; the
                    // running-uninstall stage is handled by the next event, which sends no pause
                    // request.
                    await ContentsChangePause(args, "c_content_change_pause_preparing_uninstall", ContentState.UnInstalling);
                }
                catch (Exception e)
                {
                    OutputErrorException("send_content_change_pause_preparing_uninstall", e, true);
                }

            });
            // アンインストール中の停止通知
            OnUiEvent("send_content_change_pause_uninstalling", async args =>
            {
                // Unlike the other pause events, this shows an Ok-only alert and sends nothing to
                // the pipe, so a running uninstall is not paused from here.
                try
                {

                    // アンインストール中の件はダイアログ(押下Okのみ)だけ出して、
                    // 何もしない
                    await _windowControlHelper.
                        ShowDialog(new DialogDisplayInfo
                            {
                                type = DialogType.Alert,
                                title = _localizer.GetString("c_confirm"),
                                message = _localizer.GetString("c_content_change_pause_uninstalling"),
                                level = DialogLevel.Info,
                                parent = WindowType.Main
                            }
                            , select =>
                            {
                                // ダイアログ結果
                                // 処理なし
                            }, true);

                }
                catch (Exception e)
                {
                    OutputErrorException("send_content_change_pause_uninstalling", e, true);
                }

            });
            // チェック中の停止通知
            OnUiEvent("send_content_change_pause_check", async args =>
            {
                try
                {
                    await ContentsChangePause(args, "c_content_change_pause_check", ContentState.Checking);
                }
                catch (Exception e)
                {
                    OutputErrorException("send_content_change_pause_check", e, true);
                }

            });
            // 再配置中の停止通知
            OnUiEvent("send_content_change_pause_relocate", async args =>
            {
                try
                {
                    await ContentsChangePause(args, "c_content_change_pause_relocate", ContentState.Relocating);
                }
                catch (Exception e)
                {
                    OutputErrorException("send_content_change_pause_relocate", e, true);
                }

            });

            #endregion

            #region コンテンツメニュー操作
            // Handler for "send_create_shortcuts", where args is a cuid. Nothing happens when the
            // content is not cached; otherwise a confirm dialog names the content, and only Ok
            // sends the CreateShortcutsRequestModel.
            OnUiEvent("send_create_shortcuts", async args =>
            {

                try
                {
                    // コンテンツ名で表示
                    ContentInfo content = _userSettingDataHelper.GetContentInfo((string) args);
                    if (content == null)
                    {
                        return;
                    }

                    // 確認ダイアログ
                    await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                    {
                        title = _localizer.GetString("c_confirm"),
                        message = _localizer.GetString("c_content_create_shortcuts" , content.name),
                        level = DialogLevel.Info,
                        parent = WindowType.Main
                    }, select =>
                    {
                        // ダイアログ結果
                        if (select != DialogButtonSelect.Ok)
                        {
                            return;
                        }
                        // ショートカット生成送信
                        var model = new CreateShortcutsRequestModel
                        {
                            cuid = (string) args
                        };

                        // The dialog callback is synchronous, so this task is not awaited.
                        // BsRequest catches its own errors, so failures are logged inside it
                        // rather than by the catch below.
                        BsRequest(model);
                    }, true);
                }
                catch (Exception e)
                {
                    OutputErrorException("send_create_shortcuts", e, true);
                }
            });
            // コンテンツアンインストール
            OnUiEvent("send_content_uninstall", async args =>
           {
               // Handler for "send_content_uninstall", where args is a cuid. The name shown in the
               // dialog comes from the cached content list. When the content is no longer in that
               // list, the name comes from the installation option setting instead; if neither has
               // it, no dialog is shown.
               try
               {
                   // コンテンツ名で表示
                   ContentInfo content = _userSettingDataHelper.GetContentInfo((string)args);
                   string contentName = string.Empty;


                   if (content == null)
                   {
                       // 使いまわされたときはJson取得できないので、
                       // ざんていで差し替え処理
                       InstallationInfo installinfo = _userSettingDataHelper.GetContentOptionSetting((string)args);
                        if (installinfo == null)
                       {
                           return;
                       }
                       contentName = installinfo.content_name;
                   }else{
                       contentName = content.name;
                   }

                   await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                   {
                       title = _localizer.GetString("c_confirm"),
                       message = _localizer.GetString("c_content_uninstall", contentName),
                       level = DialogLevel.Info,
                       parent = WindowType.Main
                   }, select =>
                   {
                        // ダイアログ結果
                        bool isUninstall = false;
                       // Only Ok sends the uninstall request and the "content_uninstall_start"
                       // notice. The request task is not awaited, so the notice follows
                       // immediately instead of after the pipe answers.
                       if (select == DialogButtonSelect.Ok)
                       {

                        // アンインストール送信
                        var model = new ContentUninstallRequestModel
                           {
                               cuid = (string)args
                           };

                           BsRequest(model);

                           isUninstall = true;

                           SendIpcMainWindow("content_uninstall_start", (string)args);
                       }

                       // The dialog result is reported whether the user confirms or cancels.
                       // isUninstall is true only when the uninstall request was sent.
                       SendSettingResult("content_uninstall_start_dialog", "", (string)args, isUninstall);
                   }, true);

               }
               catch (Exception e)
               {
                   OutputErrorException("send_content_uninstall", e, true);
               }

           });
            // コンテンツチェック
            OnUiEvent("send_content_check", async args =>
            {
                // Handler for "send_content_check". It follows the same confirm pattern as
                // shortcuts and sends a ContentCheckRequestModel on Ok; an uncached cuid ends
                // silently.
                try
                {
                    // コンテンツ名で表示
                    ContentInfo content = _userSettingDataHelper.GetContentInfo((string)args);
                    if (content == null)
                    {
                        return;
                    }

                    await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                    {
                        title = _localizer.GetString("c_confirm"),
                        message = _localizer.GetString("c_content_check", content.name),
                        level = DialogLevel.Info,
                        parent = WindowType.Main
                    }, select =>
                    {
                        // ダイアログ結果
                        if (select != DialogButtonSelect.Ok)
                        {
                            return;
                        }
                        // チェック送信
                        var model = new ContentCheckRequestModel
                        {
                            cuid = (string)args
                        };

                        BsRequest(model);
                    }, true);

                }
                catch (Exception e)
                {
                    OutputErrorException("send_content_check", e, true);
                }
            });
            // コンテンツインストールディレクトリ選択
            OnUiEvent("content_select_directory", async args=>{


                // Handler for "content_select_directory", where args is a cuid. Settings are
                // refreshed first, so the dialog opens on the current install location. The dialog
                // callback runs for each button press: Change opens a native folder picker and
                // passes the choice back to the dialog window, and Ok with a path saves it.
                try{
                    // 現在の設定取得
                    string cuid = (string)args;
                   await _appHelper.BsGetSettings();

                    ContentInfo targetInfo = _userSettingDataHelper.GetContentInfo(cuid);
                    if(targetInfo == null)
                        return;

                    DialogDisplayInfo dd = new DialogDisplayInfo
                    {
                        title = _localizer.GetString("l_setting_change_installation_location"),
                        message = _localizer.GetString("l_dialog_installation_location"),
                        type = DialogType.DirectorySelect,
                        level = DialogLevel.Info,
                        parent = WindowType.Main,
                        // ダイアログ追加オプション
                        directory = _userSettingDataHelper.GetContentInstallLocation(cuid)
                    };

                    // This form of the callback also receives param, the path text the dialog
                    // holds when the button is pressed.
                    await _windowControlHelper.ShowDialog(dd, async (select, param) =>
                    {

                        _logger.LogDebug($"[Dialog Result] {select} params => {param}");
                        // キャンセルは何もしない
                        if(select == DialogButtonSelect.Cancel)
                            return;

                        if(select == DialogButtonSelect.Change)
                        {
                            // ディレクトリー選択ダイアログ
                            BrowserWindow dialogWindow = _windowControlHelper.GetWindow(WindowType.Dialog);
                            // The picker is parented to the dialog window and starts at
                            // dd.directory, which is the location captured when the dialog opened.
                            string resultPath = await _windowControlHelper.ShowSelectDirctoryWindow(dialogWindow, dd.directory);
                            if (string.IsNullOrWhiteSpace(resultPath))
                            {
                                // キャンセルの場合は何もしない
                                return;
                            }
                            // ディレクトリー選択結果
                            // ダイアログに返す。
                            Electron.IpcMain.Send(dialogWindow, "directory_change_result", resultPath);
                            // Change never saves; saving happens only when Ok arrives with a
                            // non-blank param.
                            return;

                        }else if(select == DialogButtonSelect.Ok && !string.IsNullOrWhiteSpace(param))
                        {
                            //保存ボタン

                            // 現在の設定
                            InstallationInfo contentOption = _userSettingDataHelper.GetContentOptionSetting(cuid);
                            // Without a stored install_location there is no current location to
                            // compare against, so the change is dropped silently.
                            if(contentOption == null || string.IsNullOrWhiteSpace(contentOption.install_location))
                                return;

                            // This is an ordinal string comparison, so D:\Games and D:\Games\
                            // count as different, and the second one goes on to the existence
                            // check and the update.
                            if(param == contentOption.install_location)
                            {
                                // 変更がなければ何もしない
                                return;

                            }

                            // ディレクトリーが存在しているならエラーダイアログ
                            if(_appHelper.CheckExistsDir(param, contentOption.install_dir_name, contentOption.install_location))
                            {
                                // CheckExistsDir receives the new path, the content's folder name
                                // and the current location. When it reports a clash, the message
                                // names install_dir_name and no update is sent.
                                var errorMsg = _localizer.GetString("e_error_change_content_directory_exists" ,contentOption.install_dir_name);
                                await _ShowContentError(errorMsg,false);
                                return;
                            }


                            // The new path is sent as an "install_location" setting for this cuid.
                            // BsUpdateSetting sends it through the pipe, reports on
                            // "setting_change_result" and refreshes settings.
                            var item = new UpdateSettingItem()
                            {
                                target_name = "install_location",
                                cuid = cuid,
                                target_value = param
                            };

                            await BsUpdateSetting(item);

                        }
                    }, true);
                }
                catch(Exception e)
                {
                    OutputErrorException("content_select_directory", e, isCheckErrorCount: true);
                }


            });

            // ブラウザサポートページを開く
            // contentInfo.cuidを送ってる
            OnUiEvent("send_support_page", async args =>
            {
                // Handler for "send_support_page". It opens the cached support_page_url; a missing
                // content entry or a blank URL ends silently.
                try
                {
                    // URL取得
                    ContentInfo content = _userSettingDataHelper.GetContentInfo((string)args);
                    if (content == null || string.IsNullOrWhiteSpace(content.support_page_url))
                    {
                        return ;
                    }
                    await Electron.Shell.OpenExternalAsync(content.support_page_url);
                }
                catch (Exception e)
                {
                    OutputErrorException("browser_open", e, true);
                }
            });

            #endregion
            // コンテンツ処理エラー
            OnUiEvent("contents_operetion_error", async args =>
            {
                // Handler for "contents_operetion_error", where args is JSON with an errorCode.
                // Three codes map to localized messages, which appear as an error alert over the
                // main window. Every other code returns without any dialog, so the initial "error"
                // value never reaches the dialog.
                try
                {
                    // JSON デシリアライズ
                    ContentsOperationErrorRequestModel errorModel = JsonUtility.ToObj<ContentsOperationErrorRequestModel>((string)args);
                    string content = "error";


                    // エラーダイアログ作成
                    switch (errorModel.errorCode)
                    {
                        case ContentsOperationErrorCode.PlayNotFound:
                            // 起動ファイルが見つからない場合
                            content = _localizer.GetString("e_content_operetion_error_PlayNotFound");
                            break;
                        case ContentsOperationErrorCode.FailedRequest:
                            // コンテンツリクエスト情報取得失敗かログイン情報取得失敗
                            content = _localizer.GetString("e_content_operetion_error_FailedRequest");
                            break;
                        case ContentsOperationErrorCode.FailedPlay:
                            // コンテンツ起動失敗
                            content = _localizer.GetString("e_content_operetion_error_FailedPlay");
                            break;
                        default:
                            return;
                    }

                    // Passing isLogin false parents the alert to the main window.
                    await _ShowContentError(content, false);


                }
                catch (Exception exception)
                {
                    OutputErrorException("contents_operetion_error", exception, true);
                }

            });

            // ダウンロードキャッシュ最削除確認
            OnUiEvent("download_cache_delete", async _ =>
            {
                // Handler for "download_cache_delete". It ignores args, shows a confirm dialog and
                // sends an unawaited DeleteCacheRequestModel on Ok.
                await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                {
                    title = _localizer.GetString("c_confirm"),
                    message = _localizer.GetString("c_download_cache_confirm"),
                    level = DialogLevel.Info,
                    parent = WindowType.Main
                }, select =>
                {
                    // ダイアログ結果
                    if (select != DialogButtonSelect.Ok)
                    {
                        return;
                    }
                    BsRequest(new DeleteCacheRequestModel());
                }, true);
            });


        }

        /// <summary>
        /// This method is async void, so callers cannot await it. The URL points at this app's own
        /// web server on BridgeSettings.WebPort, with param appended after "?"; for example, port
        /// 8080 and "cuid=abc" give localhost:8080/Terms/Content?cuid=abc over http.
        /// </summary>
        private async void ShowContentTerms(string param)
        {
            _logger.LogDebug($"[IPC SEND] show_content_terms");

            string targetUrl = $"http://localhost:{BridgeSettings.WebPort}/Terms/Content?" + param;
            await _windowControlHelper.CreateTermsWindow(targetUrl);

        }

        // コンテンツ状態取得
        private async void BsGetContentState(string cuid)
        {
            // Asks the pipe for one content's state, records whether that state is Maintenance,
            // and forwards the whole result as JSON.
            try
            {
                var stateResult = await _pipe.SendLauncherAction<ContentStateRequestModel, ContentStateResultModel>(new ContentStateRequestModel
                {
                    cuid = cuid
                });

                // メンテナンス状態を保持
                _userSettingDataHelper.SetContentMaintenance(cuid, stateResult.content_state == ContentState.Maintenance);

                string resultJson = JsonUtility.SerializeToString(stateResult);
                SendIpcMainWindow("update_content_state", resultJson);
            }
            catch (BsException be)
            {
                // タイムアウトは何もしない
                if (be.ErrorCode == BsErrorCode.TimeOut)
                {
                    // A timeout returns without a dialog or a log entry.
                    return;
                }

                // 共通処理
                bool isContinue = await CommonCheckBsExceptionAsync(be);
                // When the shared check says not to continue, it has already handled the error.
                // Otherwise a debug dialog with no parent window shows the localized text for
                // _default_error_prefix plus the exception message.
                if (!isContinue)
                {
                    return;
                }
                await _windowControlHelper.ShowDebugErrorDialog(
                    _localizer.GetString(_default_error_prefix + be.Message)
                    , null
                );
            }
            catch (Exception e)
            {
                // isCheckErrorCount is false here, unlike most other calls in this controller.
                OutputErrorException("BridgeService(BsGetContentState)", e, false);
            }
        }

        // コンテンツのインストール情報取得
        private async Task<InstallationInfo> GetContentOptions(string targetCuid)
        {
            // 最新の設定を取得してから返す
            await _appHelper.BsGetSettings();
            InstallationInfo options = _userSettingDataHelper.GetContentOptionSetting(targetCuid);
            return options;
        }

        // コンテンツ一覧取得
        private async Task<Tuple<bool, string>> GetContentList()
        {
            // Fetches the content list through the API, sending the language, account id, content
            // group key and the release-notes request value. It returns (true, release date) on
            // success and (false, null) after any handled error; FirstInit relies on that flag.
            var api_url = "/api/content/list";
            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
            try
            {
                LanguageDefine language = _userSettingDataHelper.GetLanguage(true).Value;
                var accid = _userSettingDataHelper.GetAccId();
                var response = await _protocolRequester.Request<ContentListRequestModel, ContentListResponseModel>(api_url, new ContentListRequestModel
                {
                    language = language,
                    acc_id = accid,
                    content_group_key = _userSettingDataHelper.GetContentGroupKey(),
                    releasenotes = _userSettingDataHelper.RequestRereleasenotes()
                });
                // The next step caches the union of PC and browser entries in server order, before
                // any sorting. Union drops entries that compare equal, so an entry present in both
                // lists is kept once.
                _logger.LogDebug($"[API] {api_url}: pc_contents => {response.pc_contents.Count} browser_contents  => {response.browser_contents.Count}");

                // PC・ブラウザの両方を保持
                _userSettingDataHelper.SetContentList(response.pc_contents.Union(response.browser_contents).ToList(), response.launcher_releasenotes);

                // 新着 → 表示順 → コンテンツID → 環境 で並べ替え
                response.pc_contents = response.pc_contents
                    .OrderByDescending(x => x.is_new)
                    .ThenBy(x => x.launcher_index)
                    .ThenBy(x => x.content_id)
                    .ThenBy(x => x.environment)
                    .ToList();
                // Both lists are sorted the same way, and only for the page. New items come first
                // (true sorts after false, hence descending), then launcher_index, content_id and
                // environment ascending. For example, A (is_new false, index 1) and B (is_new
                // true, index 5) come out as B, A.
                response.browser_contents = response.browser_contents
                    .OrderByDescending(x => x.is_new)
                    .ThenBy(x => x.launcher_index)
                    .ThenBy(x => x.content_id)
                    .ThenBy(x => x.environment)
                    .ToList();

                string resultJson = JsonUtility.SerializeToString(response);
                SendIpcMainWindow("update_content_list", resultJson);

                // release_date is null when launcher_releasenotes is null, and then FirstInit does
                // not register the release-notes check.
                return new Tuple<bool, string>(true, response.launcher_releasenotes?.release_date);
            }
            catch (ApiException apiException)
            {
                await CommonCheckApiExceptionAsync(apiException);
            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }

            // This line is reached only after an exception was handled above.
            return new Tuple<bool, string>(false, null);
        }

        // コンテンツタブ取得
        private async void GetContentTabs(string cuid)
        {
            // Fetches one content's tabs and extra data and caches them. It then adjusts the game
            // tab URL and colors from the per-content theme and sends everything, with the
            // installation options, on "update_content_tab". It is async void, so callers never
            // see the outcome; errors are handled here.
            var api_url = "/api/content/tabs";
            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
            try
            {
                var accid = _userSettingDataHelper.GetAccId();
                LanguageDefine language = _userSettingDataHelper.GetLanguage(true).Value;
                var response = await _protocolRequester.Request<ContentTabRequestModel, ContentTabResponseModel>(api_url, new ContentTabRequestModel
                {
                    cuid = cuid,
                    language = language,
                    acc_id = accid
                });
                _logger.LogDebug($"[API] {api_url} tabs count => {response.tabs.Count}");

                _userSettingDataHelper.SetContentAddData(response);
                _userSettingDataHelper.SetContentUniqueConfigList(cuid, response.unique_configs);

                InstallationInfo options = await GetContentOptions(cuid);

                // コンテンツ別のテーマ設定
                List<UserSettingTheme> themes = _userSettingDataHelper.GetSettingsTheme();
                // The theme list is searched by cuid, and the first match wins. With no match, the
                // server values stay as they are.
                UserSettingTheme theme = themes.FirstOrDefault(t => t.cuid == cuid);

                // ゲームタブのURLにパラメータを付与
                ContentTabResponseModel.TabInfo gameTab = response.tabs.FirstOrDefault(x => x.tab_type == ContentTabType.Game);
                // Only the first Game tab is changed. For example, with server background "a.jpg",
                // theme background "b.jpg", a non-default login_type and an installed content, the
                // added params are background=b.jpg and scene=installed. With no background and no
                // installation, the URL is left untouched.
                if (gameTab != null)
                {
                    string background = response.background_url;
                    if (theme != null && !string.IsNullOrEmpty(theme.BackgroundUrl))
                    {
                        background = theme.BackgroundUrl;
                    }

                    Dictionary<string, string> urlParams = new Dictionary<string, string>();
                    if (!string.IsNullOrEmpty(background))
                    {
                        urlParams["background"] = background;
                    }
                    // default(LoginType) is the enum's zero value. scene=installed is added only
                    // when the login type differs from that value, options exist and installed is
                    // true.
                    if (response.login_type != default(LoginType) && options != null && options.installed)
                    {
                        urlParams["scene"] = "installed";
                    }
                    if (urlParams.Count > 0)
                    {
                        gameTab.url = StringUtility.AddUrlParams(gameTab.url, urlParams);
                    }
                }

                // A theme overrides the colors only when it sets FontColor, and then its
                // BackgroundColor is copied too, even when that one is empty.
                if (theme != null && !string.IsNullOrEmpty(theme.FontColor))
                {
                    response.font_color = theme.FontColor;
                    response.background_color = theme.BackgroundColor;
                }

                ContentTabResult result = new ContentTabResult
                {
                    content_tab = response,
                    options = options
                };
                string resultJson = JsonUtility.SerializeToString(result);
                SendIpcMainWindow("update_content_tab", resultJson);
            }
            catch (ApiException apiException)
            {
                await CommonCheckApiExceptionAsync(apiException);
            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
        }

        // エラー情報設定
        private async Task _ShowContentError(string msg, bool isLogin = false)
        {
            WindowType parent = (isLogin) ? WindowType.Login : WindowType.Main;
            DialogDisplayInfo info = new DialogDisplayInfo
            {
                level = DialogLevel.Error,
                type = DialogType.Alert,
                parent = parent,
                title = _localizer["e_error_title"],
                message = msg
            };


            // ダイアログ表示
            await _windowControlHelper.ShowDialog(info, select => { }, true);
        }

        // コンテンツ処理停止確認
        private async Task ContentsChangePause(object args, string resourceName, ContentState state)
        {
            // Shared by the pause handlers, and nothing happens for an uncached cuid. On Ok, the
            // page first gets a state update with is_canceling = true, and then the pause request
            // is sent without awaiting it.
            ContentInfo content = _userSettingDataHelper.GetContentInfo((string)args);
            if (content == null)
            {
                return;
            }

            await _windowControlHelper.ShowDialog(new DialogDisplayInfo
            {
                title = _localizer.GetString("c_confirm"),
                message = _localizer.GetString(resourceName, content.name),
                level = DialogLevel.Info,
                parent = WindowType.Main
            }, select =>
            {
                // ダイアログ結果
                if (select != DialogButtonSelect.Ok)
                {
                    return;
                }

                // 停止中であることを通知
                var res_send = new ContentStateResultModel()
                {
                    cuid = (string)args,
                    content_state = state,
                    caption = "",
                    is_canceling = true
                };
                SendIpcMainWindow("content_update_start", JsonUtility.ToJson(res_send));

                // 停止送信
                var model = new ContentChangePauseRequestModel
                {
                    cuid = (string)args
                };

                BsRequest(model);
            }, true);
        }

        // Ocean認証code取得
        private async Task<string> GetOceanAuthCode(string cuid)
        {
            // Requests a login code for the content. It returns the code, or null on maintenance
            // after the maintenance dialog. On any error it also returns null, after a
            // login-failed alert, unless the shared check stopped processing.
            var api_url = "/api/content/generate_ocean_authcode";
            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
            try
            {
                // OceanのmailAuth認証取得
                var response = await _protocolRequester.Request<ContentOceanAuthcodeRequestModel, ContentOceanAuthcodeResponseModel>(api_url, new ContentOceanAuthcodeRequestModel
                {
                    acc_id = _userSettingDataHelper.GetAccId(),
                    content_unique_id = cuid
                });
                _logger.LogDebug($"[API] {api_url} ocean_authcode => {response.ocean_authcode} is_maintenance => {response.is_maintenance}");

                // A maintenance flag takes priority over any code in the response.
                if (response.is_maintenance)
                {
                    await _appHelper.ShowContentMaintenaceDialog(cuid);
                    return null;
                }


                return response.ocean_authcode;

            }
            catch (ApiException apiException)
            {
                // The login-failed alert is parented to the Login window because isLogin is true;
                // if the shared check ends processing, null is returned without the alert.
                bool isContinue = await CommonCheckApiExceptionAsync(apiException);
                if (!isContinue)
                {
                    return null;
                }
                // 認証失敗ダイアログ
                await _ShowContentError(_localizer.GetString("e_error_code_LoginFailed"), true);
            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
                // 認証失敗ダイアログ
                await _ShowContentError(_localizer.GetString("e_error_code_LoginFailed"), true);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }

            return null;

        }

        // Content ログイン ログ送信
        private async Task SendLogContentLogin(string cuid)
        {
            // Records a content login through the API, and failures never reach the user. An
            // ApiException is logged only if the shared check lets processing continue; other
            // exceptions go to OutputErrorException.
            var api_url = "/api/content/login/log/save";
            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");

            try
            {
                // Contentログイン通知
                await _protocolRequester.Request<ContentLoginLogRequestModel, ContentLoginLogResponseModel>(api_url, new ContentLoginLogRequestModel
                {
                    content_unique_id = cuid,
                    acc_id = _userSettingDataHelper.GetAccId()
                });

                _logger.LogDebug($"[API] {api_url} success");

            }
            catch (ApiException apiException)
            {
                bool isContinue = await CommonCheckApiExceptionAsync(apiException);
                if (isContinue)
                {
                    _logger.LogError("[API(" + api_url + ") Error] ErrorCode:" + apiException.Message);
                }
            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }

        }

        // BSへログイン情報送信
        private async Task<bool> BsContentLoginCcompletedRequest(string cuid, string code)
        {
            // Stores the code locally, then sends cuid, code and the content's start parameters
            // through the pipe. It returns true only when the pipe call completes and false on
            // every failure; the login-failed alert appears unless the shared BsException check
            // stops processing.
            var typename = "ContentLoginCcompletedRequestModel";
            _logger.LogDebug("[BridgeService] send " + typename + " start ----------------------------------------");

            // The code is saved before sending, so it stays cached even when the pipe call fails.
            try
            {

                // ログイン情報保持しておく
                _userSettingDataHelper.SetContentLoginCode(cuid, code);

                // BSへログイン情報渡す
                await _pipe.SendLauncherAction<ContentLoginCcompletedRequestModel, LauncherActionResponseModel>(new ContentLoginCcompletedRequestModel
                {
                    cuid = cuid,
                    code = code,
                    start_params = _userSettingDataHelper.GetContentStartParams(cuid)
                });

                return true;
            }
            catch (BsException be)
            {

                // 共通処理
                bool isContinue = await CommonCheckBsExceptionAsync(be);
                if (!isContinue)
                {
                    // Bsが終了してるなどで共通処理で終わらせる場合
                    return false;
                }


                // 認証失敗ダイアログ
                await _ShowContentError(_localizer.GetString("e_error_code_LoginFailed"), true);

                return false;

            }
            catch (Exception e)
            {
                OutputErrorException("BridgeService(" + typename + ")", e, true);
                // 認証失敗ダイアログ
                await _ShowContentError(_localizer.GetString("e_error_code_LoginFailed"), true);
            }
            finally
            {
                _logger.LogDebug("[BridgeService] send " + typename + " end ------------------------------------------");
            }

            return false;
        }


        #endregion IPC

        #region Content Event


        /// <summary>
        /// All services are injected. Everything except signal goes to the base class.
        /// </summary>
        public HomeController(IStringLocalizer<SharedResource> localizer,
                            IUserSettingDataHelper usHelper,
                            IWindowControlHelper wcHelper,
                            IProtocolRequester pReq,
                            ILogger<HomeController> logger,
                            IBridgeServiceCommunicator pipe,
                            ISignalControlHelper signal,
                            ISocialDataHelper social,
                            IAppHelper appHelper)
            : base(localizer, usHelper, wcHelper, pReq, pipe, logger , social , appHelper)
        {
            _logger = logger;
            _signal = signal;
        }

        // ホーム表示
        public async Task<IActionResult> Index(SendMainPageDefine sendpage = SendMainPageDefine.None,string cuid = null , ContentTabType? tabtype = null)
        {

            // Entry point for the home screen. It sets the app status, works out the starting
            // content and the view flags, binds all UI events, then waits for the main window so
            // that FirstInit can run once its page has loaded. Any exception is logged, calls
            // WindowStartUpError and ends in BadRequest.
            try
            {


            _appHelper.SetAppStatus(AppStatus.Nomal);


                // 起動時パラメータでコンテンツ指定で起動したかどうか(ショートカット起動)
                string shortcut_cuid = _windowControlHelper.PickShortCutCuid();
                // A non-blank cuid from the startup parameters means the launcher was started from
                // a content shortcut. Only this flag reaches the view; the cuid itself is not used
                // here.
                bool shortcutStart = (!string.IsNullOrWhiteSpace(shortcut_cuid));


            // 初回表示時は最後に起動したコンテンツを表示する。
            if (cuid == null)
            {
                    // Only null is replaced, so an empty cuid passed in stays empty.
                    cuid = _userSettingDataHelper.GetDefaultContent();
            }


            // indexに必要な情報を設定してView呼び出し
            HomeModel model = new HomeModel
            {
                hostUrl = $"http://localhost:{BridgeSettings.WebPort}",
                errorUrl = $"http://localhost:{BridgeSettings.WebPort}/Error/IframeError",
                cuid = cuid,
                page = sendpage,
                tabType = tabtype,
                    appVersion = _appHelper.GetAppVersionStr(),
                    shortcutStart = shortcutStart,
                    startAnimeSkip = !_userSettingDataHelper.IsFirstStart()
                };


                // Order matters here. startAnimeSkip is read before the first-start flag is
                // cleared, so the first Index call gets false and later calls get true.
                _userSettingDataHelper.SetFirstStart(false);

                // Electronのイベント取得
                ElectronEventBind();

                // メインウィンドウ参照取得 異常時リトライ
                BrowserWindow mainWindow = null;
            // Up to five attempts, with a 200 ms pause after each miss. Found on try 3 means two
            // pauses (about 400 ms) and count stays 3. Never found means five pauses (about 1 s)
            // and count ends at 6, which is the value the failure log shows.
            int count = 1;
            while (mainWindow == null && count <= 5)
            {
                // An exception from GetWindow is treated the same as a null result and retried.
                try
                {
                        _logger.LogDebug($"[Home Strart] count => " + count);
                        mainWindow = _windowControlHelper.GetWindow(WindowType.Main);
                }catch(Exception)
                {

                }
                    // メインウィンドウがなかったらリトライ(ウィンドウ起動だと、　異常時以外はタイミング次第で何らかの理由で取得に失敗するので処理変えない方がよいと思う)
                    if (mainWindow == null)
                {
                    await Task.Delay(200);
                    count++;
                }
            }

                if (mainWindow != null)
                {
                    _logger.LogDebug("[Home Strart success] count => " + count);

                    // handler is declared before it is assigned so that the lambda can unsubscribe
                    // itself. FirstInit therefore runs for the first finished page load, and the
                    // handler is removed after FirstInit completes.
                    Action handler = null;

                    handler = async () =>
                    {
                        await FirstInit(mainWindow);

                        mainWindow.WebContents.OnDidFinishLoad -= handler;
                    };
                    mainWindow.WebContents.OnDidFinishLoad += handler;
                }
                else
                {

                    // 外側のアプリ閉じるがこっちだと動かない
                    _windowControlHelper.SetHideAppDialogFlag(true);

                    // 取得失敗でエラーページ
                    await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                    {
                        title = _localizer.GetString("c_confirm"),
                        message = _localizer.GetString("e_window_open_faild"),
                        type = DialogType.Alert,
                        level = DialogLevel.Info,
                    }, select =>
                    {
                        // ダイアログ結果
                        if (select == DialogButtonSelect.Ok)
                        {
                            // Ok closes the root window and leaves the app running in the tray
                            // only.
                            _windowControlHelper.RootWindowClose();
                            _appHelper.SetAppStatus(AppStatus.TrayOnly);
                        }
                    },
                    true);
                    _logger.LogError("[Home Strart faild] count => " + count);

                }

                // The view is returned even when the main window was not found; the alert above is
                // then the only sign of the failure.
                return View(model);
            }catch (Exception exception)
            {
                this._logger.LogError("[HomeIndex Error]" + exception.Message);
                this._logger.LogError(exception.StackTrace ?? "");
                await _appHelper.WindowStartUpError();
            }
            return BadRequest();
        }



        #endregion Content Event

        #region Settings Event

        /// <summary>
        /// 一般設定
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public IActionResult Settings()
        {
            try
            {
                // "All" selects the general settings variant of the Settings view component. The
                // try covers only creating the result, because ASP.NET Core renders a
                // ViewComponentResult later.
                return ViewComponent("Settings", new { type = "All" });
            }
            catch (Exception exception)
            {
                this._logger.LogError("[Settings Error]" + exception.Message);
                this._logger.LogError(exception.StackTrace ?? "");
                return BadRequest();
            }
        }

        /// <summary>
        /// 詳細設定
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public IActionResult TotalSettings()
        {
            try
            {
                // Uses the same component with "Total" for the detailed settings.
                return ViewComponent("Settings", new { type = "Total" });
            }
            catch (Exception exception)
            {
                this._logger.LogError("[TotalSettings Error]" + exception.Message);
                this._logger.LogError(exception.StackTrace ?? "");
                return BadRequest();
            }
        }

        // Settings Electron event bind
        private void ElectronEventBind()
        {
            // Registers every UI event for the main window: the content, profile and shop handlers
            // first, then the settings, browser, social, logout, achievement and release-note
            // handlers below. Index calls it.
            ElectronEventBindContent();
            ElectronEventBindProfile();
            ElectronEventBindShop();

            // Echoes the page's own payload back on "update_settings".
            OnUiEvent("get_settings", args => SendIpcMainWindow("update_settings", (string)args));

            // Handler for "bs_change_setting", where args is JSON for one UpdateSettingItem. Items
            // that the local user settings accept are written out through WriteData and reported
            // at once; anything else goes through BsUpdateSetting to the pipe. A missing
            // target_name or target_value drops the request without sending any result.
            OnUiEvent("bs_change_setting", async args =>
            {
                try
                {
                // Json変換
                UpdateSettingItem item = JsonUtility.ToObj<UpdateSettingItem>(args.ToString());
                _logger.LogDebug($"[update_setting] => "+ JsonUtility.ToJson(item));
                    // パラメータ不足はエラー処理しない
                    if (item == null || string.IsNullOrWhiteSpace(item.target_name) || string.IsNullOrWhiteSpace(item.target_value))
                    {
                        return;
                    }

                    // UserSettingに保存後、Jsonの値が上書きだけならそれで終了。
                    bool isDataWrite = _userSettingDataHelper.SetUserSettingItem(item);

                    if (isDataWrite)
                    {
                        // UserSettingデータに書き込めた場合は、ここで終わり(server側に送信する内容変更ではない)
                        try
                        {
                            // A write failure is reported back with isSuccess false and the common
                            // update message.
                            _userSettingDataHelper.WriteData();
                            SendSettingResult(item.target_name, item.target_value, item.cuid, true);
                        }
                        catch (Exception exception)
                        {
                            _logger.LogError("[update_setting Error] user setting => "+ exception.Message);
                            SendSettingResult(item.target_name, item.target_value, item.cuid, false, _localizer.GetString("e_error_common_update"));
                        }

                        return;
                    }

                    await BsUpdateSetting(item);
                }
                catch (Exception exception)
                {
                    _logger.LogError("[update_setting Error] => " + exception.Message);
                }
            });

            // サポートボタン
            OnUiEvent("browser_open", async args =>
            {
                try
                {
                    string url = (string)args;
                    // Only absolute http and https URLs are opened. A relative path, a file: URI
                    // or a mailto: URI is logged as unsupported and ignored.
                    if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                        || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                    {
                        _logger.LogWarning("[browser_open] unsupported url => " + url);
                        return;
                    }
                    await Electron.Shell.OpenExternalAsync(url);
                }
                catch (Exception e)
                {
                    OutputErrorException("browser_open", e, true);
                }
            });

            // ソーシャルウィンドウ表示
            OnUiEvent("show_social_window", async args =>
            {
                await ShowSocialWindow((string)args);
            });

            // ログアウト
            OnUiEvent("user_logout", async args =>
            {
                try
                {
                    // Handler for "user_logout". It shows a confirm dialog naming the app, then
                    // runs Logout in a Task.Run so the dialog callback returns at once; the
                    // outcome is not checked here.
                    var appName = _localizer.GetString("app_name");

                    // 確認ダイアログ
                    await _windowControlHelper.ShowDialog(new DialogDisplayInfo
                    {
                        title = _localizer.GetString("c_confirm"),
                        message = _localizer.GetString("c_logout_confirm", appName),
                        type = DialogType.Confirm,
                        level = DialogLevel.Info,
                        parent = WindowType.Main
                    }, select =>
                    {
                        // ダイアログ結果
                        if (select != DialogButtonSelect.Ok)
                        {
                            return;
                        }
                        // ログアウト
                        Task.Run(async () =>
                        {
                            await _appHelper.Logout();
                        });
                    }, true);
                }
                catch (Exception e)
                {
                    OutputErrorException("user_logout", e, true);
                }
            });

            // 実績ページ表示
            OnUiEvent("show_achievement", async args =>
            {
                try
                {
                    _logger.LogInformation($"show_achievement args: {args != null}");
                    // A null args makes ToString throw, which ends in the catch below; the null
                    // check above only changes the log text.
                    string param = args.ToString();
                    await _windowControlHelper.CreateAchievementWindow(param);
                }
                catch (Exception e)
                {
                    OutputErrorException("show_achievement", e, true);
                }
            });

            //############################################
            // HOME
            //############################################
            OnUiEvent("send_content", args => SendIpcMainWindow("send_content", (string)args));
            // Both events are plain relays that forward the argument unchanged; "send_news" goes
            // back out as "send_content_news".
            OnUiEvent("send_news", args => SendIpcMainWindow("send_content_news", (string)args));
            // Handler for "send_social". During chat maintenance nothing happens. If the social
            // window exists, the cuid is sent to it to select that room; otherwise the window is
            // opened with args as its parameter.
            OnUiEvent("send_social", async args =>
            {
                // ソーシャル画面を開閉自在にする
                bool isSocialMaintenance  = await _appHelper.IsSocailMaintenance(true);
                if(isSocialMaintenance)
                    return;

                // 新規ウィンドウなのか、処理
                if(_windowControlHelper.ExistWindow(WindowType.Social))
                {
                    // 指定CUIDのルームを選択する
                    SendIpcSocialWindow("send_room", (string)args);
                }
                else
                {
                    await ShowSocialWindow((string)args);
                }
            });

            // リリースノート表示
            OnUiEvent("show_relese_note",  async args => {
                await _windowControlHelper.CreateReleseNotesWindow();
            });

        }



        #region 各ウィンドウの処理

        /// <summary>
        /// Home
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <returns></returns>
        private async Task FirstInit(BrowserWindow mainWindow)
        {
            // Runs after the main page first finishes loading. Each step stops the chain on
            // failure, in this order: content list, show window, profile, avatar list, shop. A
            // failed content list therefore leaves the main window hidden, and "init_complete" is
            // sent only when every step succeeds.
            var isContinue = false;

            // 表示するコンテンツ一覧を取得する
            Tuple<bool, string> ret = await GetContentList();
            isContinue = ret.Item1;
            if (!isContinue)
            {
                    return;
            }
            mainWindow.Show();

            // リリースノート最終確認日と比較
            if (isContinue && ret.Item2 != null)
            {
                // Registered only when the server sent a release date. When the page reports that
                // its animation finished, the release notes open if the stored check says they are
                // due, and the date is recorded after the window is created.
                OnUiEvent("load_anime_completed", async args => {
                    if(_userSettingDataHelper.CheckNeedShowReleseNotes())
                    {
                        await _windowControlHelper.CreateReleseNotesWindow();
                        _userSettingDataHelper.SetReleseNotesDate();
                    }

                });
            }

            // プロフィール一覧を取得
            isContinue = await GetProfile();
            if (!isContinue)
            {
                    return;
            }


            // GetAvatarList is called with sendIpc false, so the avatars are only cached here.
            isContinue = await GetAvatarList();
            if (!isContinue)
            {
                return;
            }


            isContinue = await GetShop();
            if (!isContinue)
            {
                    return;
            }


            // アカウント情報取得完了
            _userSettingDataHelper.SetAccountDataComplete(true);

            // ソーシャルの未読件数更新
            _socialDataHelper.SendIpcSocialBadge();

            // Sent last, after the account-complete flag and the social unread badge update.
            SendIpcMainWindow("init_complete", "");

        }

        /// <summary>
        /// ソーシャルウィンドウを開く
        /// </summary>
        /// <param name="param">交友コード検索に飛ぶか(１ならそうなる)</param>
        private async Task ShowSocialWindow(string param)
        {
            // Opens or focuses the social window. It does nothing before app quit or during chat
            // maintenance, and opens the chat terms window instead when agreement is required.
            // Only one social window is kept: an existing one is focused instead of opening
            // another.
            try
            {
                // アプリ終了前なら何もしない
                if (_appHelper.IsAppBeforeQuit())
                    return;

                // メンテナンスフラグ取得時に更新されている
                // チャットメンテナンスチェック
                bool isSocialMaintenance =  await _appHelper.IsSocailMaintenance(true);
                if(isSocialMaintenance)
                    return;


                if(_userSettingDataHelper.GetRequiredChatTermsAgree())
                {

                    await _windowControlHelper.CreateSocialTermsWindow();
                }else{


                    // 単一起動されているかどうか確認する
                    BrowserWindow socilaWindow = _windowControlHelper.GetWindow( WindowType.Social);
                    if(socilaWindow != null)
                    {
                        socilaWindow.Focus();
                        return;
                    }

                    socilaWindow = await _windowControlHelper.CreateSocialWindow(param);

                    // 読み込み完了後にソーシャル一覧の更新を要求する
                    if (socilaWindow != null)
                    {
                        // This load handler stays attached, so every finished load of this window
                        // asks it to refresh all friend types.
                        socilaWindow.WebContents.OnDidFinishLoad += () => {
                        Electron.IpcMain.Send(socilaWindow, "req_update_social_list", SocailDefine.FriendTypeAll);
                        };
                    }
                }
            }catch (Exception e)
            {
                OutputErrorException("ShowSocialWindow", e, true);
            }

        }

        #endregion 各ウィンドウの処理



        #region Bs Request Method

        /// <summary>
        /// Sends any request model through the pipe and discards the LauncherActionResponseModel.
        /// Every exception inside the try is handled here, so the returned task completes normally
        /// even when the request fails. The type name for the logs comes from the runtime type, so
        /// a null model throws at GetType before the try, and that exception reaches the caller.
        /// </summary>
        private async Task BsRequest<T>(T model)
        {
            var typename = model.GetType().ToString();
            _logger.LogDebug("[BridgeService] send " + typename + " start ----------------------------------------");

            try
            {
                await _pipe.SendLauncherAction<T, LauncherActionResponseModel>(model);
            }
            catch (BsException be)
            {
                // 共通エラー処理
                await CommonCheckBsExceptionAsync(be);
            }
            catch (Exception e)
            {
                OutputErrorException("BsRequest(" + typename + ")", e, isCheckErrorCount: true);
            }
            finally
            {
                _logger.LogDebug("[BridgeService] send " + typename + " end ------------------------------------------");
            }
        }

        /// <summary>
        /// Wraps one setting in an UpdateSettingRequestModel for the current account and sends it
        /// through the pipe. On success it reports the result and re-reads settings. After any
        /// handled error, execution falls past the finally block to the failure report at the end.
        /// </summary>
        private async Task BsUpdateSetting(UpdateSettingItem item)
        {
            var typename = "BsUpdateSetting";

            _logger.LogDebug("[BridgeService] send " + typename + " start ----------------------------------------");

            try
            {
                // BsUpdateSetting送信(cuid入ってない場合は、PC用の設定)
                UpdateSettingRequestModel model = new UpdateSettingRequestModel
                {
                    acc_id = _userSettingDataHelper.GetAccId(),
                    update_list = new List<UpdateSettingItem>()
                    {
                        item
                    }
                };

                await _pipe.SendLauncherAction<UpdateSettingRequestModel, LauncherActionResponseModel>(model);

                SendSettingResult(item.target_name, item.target_value, item.cuid);
                //ウィンドウ表示時に、settings再取得してるので、最新の設定で上書きされる
                await _appHelper.BsGetSettings();

                // This return keeps the failure report at the end from running after a success.
                return;
            }
            catch (BsException be)
            {
                // 共通処理
                await CommonCheckBsExceptionAsync(be);
            }
            catch (Exception e)
            {
                OutputErrorException(typename, e, isCheckErrorCount: true);
            }
            finally
            {
                _logger.LogDebug("[BridgeService] send " + typename + " end ------------------------------------------");
            }

            // エラー処理でGUIに結果送信(UnityからはtimeoutでErrorになる)
            SendSettingResult(item.target_name, item.target_value, item.cuid, false, _localizer.GetString("e_error_common_update"));
        }

        // Electronへ設定変更結果を送る
        private void SendSettingResult(string target_name, string target_value, string cuid = null, bool isSuccess = true, string message = "")
        {
            // Packs one setting outcome into a SettingResult for "setting_change_result". By
            // default it reports success with an empty message and no cuid, which is the form used
            // for PC-wide settings.
            try
            {
                SettingResult result = new SettingResult
                {
                    target_name = target_name,
                    target_value = target_value,
                    isSuccess = isSuccess,
                    message = message,
                    cuid = cuid
                };
                SendIpcMainWindow("setting_change_result", JsonUtility.ToJson(result));
            }
            catch (Exception e)
            {
                OutputErrorException("SendSettingResult", e, isCheckErrorCount: true);
            }
        }
        #endregion Bs Request Method


        #endregion Settings Event

        #region Window Event

        // IPC送信
        private void SendIpcMainWindow(string cannel, string msg)
        {
            // The message is dropped silently when the main window is not open.
            BrowserWindow window = _windowControlHelper.GetWindow(WindowType.Main);
            if (window != null)
            {
                Electron.IpcMain.Send(window, cannel, msg);
            }
        }

        // IPC送信
        private void SendIpcSocialWindow(string cannel, string msg)
        {
            // ソーシャルウィンドウを取得してから送信
            BrowserWindow window = _windowControlHelper.GetWindow(WindowType.Social);
            // Same check for the social window, so the sends in GetProfile and "send_social" do
            // nothing when that window is closed.
            if (window != null)
            {
                Electron.IpcMain.Send(window, cannel, msg);
            }
        }

        #endregion Window Event

        #region Social Event

        /// <summary>
        /// Loads friend, pending and requesting accounts in one call, after passing the chat
        /// maintenance flag to the app helper. Returns the response, or null after any error.
        /// </summary>
        private async Task<GetFriendListAllResponseModel> GetFriendAllList()
        {
            var api_url = "/api/friend/all/list";
            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
            var accid = _userSettingDataHelper.GetAccId();
            try
            {
                var response = await _protocolRequester.Request<GetFriendListAllRequestModel, GetFriendListAllResponseModel>(api_url, new GetFriendListAllRequestModel
                {
                    acc_id = accid
                });

                // メンテナンスフラグの判定更新
                await _appHelper.SocialMaintenance(response.is_chat_maintenance);

                _socialDataHelper.SetFriendList(Ocean.Commons.Defines.FriendType.Friend, response.friend_accounts);
                _socialDataHelper.SetFriendList(Ocean.Commons.Defines.FriendType.Pending, response.pending_accounts);
                _socialDataHelper.SetFriendList(Ocean.Commons.Defines.FriendType.Requests, response.requesting_accounts);
                return response;

            }
            catch (ApiException apiException)
            {
                bool isContinue = await CommonCheckApiExceptionAsync(apiException);
                if (!isContinue){
                    return null;
                }

                await _windowControlHelper.ShowDebugErrorDialog(
                    _localizer.GetString(_default_error_prefix + apiException.Message)
                    , WindowType.Main
                );

            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }

            return null;
        }

        /// <summary>
        /// Caches the account's groups; returns true on success and false after any error.
        /// </summary>
        private async Task<bool> GetGroupList()
        {
            var api_url = "/api/group/list";
            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
            var accid = _userSettingDataHelper.GetAccId();
            try
            {
                var response = await _protocolRequester.Request<GroupListRequestModel, GroupListResponseModel>(api_url, new GroupListRequestModel
                {
                    acc_id = accid
                });
                _socialDataHelper.SetGroupList(response.groups);

                return true;
            }
            catch (ApiException apiException)
            {
                bool isContinue = await CommonCheckApiExceptionAsync(apiException);
                if (!isContinue)
                {
                    return false;
                }
                await _windowControlHelper.ShowDebugErrorDialog(
                    _localizer.GetString(_default_error_prefix + apiException.Message)
                    , WindowType.Main
                );

            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }

            return false;
        }

        /// <summary>
        /// Invitations go into the same SetGroupList call, with true as the second argument.
        /// </summary>
        private async Task<bool> GetGroupInvitationRequests()
        {
            var api_url = "/api/group/get_invitations";
            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
            var accid = _userSettingDataHelper.GetAccId();
            try
            {
                var response = await _protocolRequester.Request<GroupGetInvitationsRequestModel, GroupGetInvitationsResponseModel>(api_url, new GroupGetInvitationsRequestModel
                {
                    acc_id = accid
                });
                _socialDataHelper.SetGroupList(response.inviting_groups,true);

                return true;
            }
            catch (ApiException apiException)
            {
                bool isContinue = await CommonCheckApiExceptionAsync(apiException);
                if (!isContinue)
                {
                    return false;
                }
                await _windowControlHelper.ShowDebugErrorDialog(
                    _localizer.GetString(_default_error_prefix + apiException.Message)
                    , WindowType.Main
                );

            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }

            return false;
        }

        /// <summary>
        /// Caches the users with active messages together with the system unread count.
        /// </summary>
        private async Task<bool> GetActiveMessageUserList()
        {
            var api_url = "/api/chat/get_active_message_users";
            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
            var accid = _userSettingDataHelper.GetAccId();
            try
            {
                var response = await _protocolRequester.Request<ChatGetActiveMessageUsersRequestModel, ChatGetActiveMessageUsersResponseModel>(api_url, new ChatGetActiveMessageUsersRequestModel
                {
                    acc_id = accid
                });

                _socialDataHelper.SetActiveMessageUserList(response.message_friends, response.system_unread_num);

                return true;
            }
            catch (ApiException apiException)
            {
                bool isContinue = await CommonCheckApiExceptionAsync(apiException);
                if (!isContinue)
                {
                    return false;
                }
                await _windowControlHelper.ShowDebugErrorDialog(
                    _localizer.GetString(_default_error_prefix + apiException.Message)
                    , WindowType.Main
                );

            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }

            return false;
        }

        #endregion Social Event

        #region Shop Event
        private void ElectronEventBindShop()
        {
            OnUiEvent("show_shop", async args =>
            {
                try
                {
                    // 共通処理
                    await _windowControlHelper.CreateShopWindow();
                }
                catch (Exception e)
                {
                    OutputErrorException("show_shop", e, true);
                }
            });
            // Handler for "exchange_item". The item id is args without its first seven characters.
            // An item the user does not own gets the exchange dialog reply and then the exchange
            // request. An owned item toggles between used and unused, and the "use" reply also
            // carries the avatar asset returned by UseShopItem.
            OnUiEvent("exchange_item", async args =>
            {
                try
                {
                    // Substring(7) throws ArgumentOutOfRangeException for text shorter than seven
                    // characters, which ends in the catch. For example, "abcdefg42" yields "42".
                    var item_id = args.ToString().Substring(7);
                    ShopInfo info = _userSettingDataHelper.GetShopInfo();
                    // SingleOrDefault throws if two items share the id; when no item matches it
                    // returns null and the handler ends.
                    ShopItemInfo item = info.items.Where(n => n.item_id == item_id).SingleOrDefault();

                    if (item == null)
                    {
                        return;
                    }
                    if (!item.isOwn)
                    {
                        SendIpcMainWindow("show_exchange_dialog_reply", item_id);

                        // This is awaited, so the handler finishes only after ExchangeShopItem has
                        // updated the cache and the coins.
                        await Task.Run(async () =>
                        {
                            await ExchangeShopItem(item_id);
                        });
                    }
                    else
                    {
                        if (item.isUse)
                        {
                            string avatar_asset = _userSettingDataHelper.UseShopItem(item.item_id, false);
                            SendIpcMainWindow("show_unuse_dialog_reply", item_id);
                        }
                        else
                        {
                            string avatar_asset = _userSettingDataHelper.UseShopItem(item.item_id, true);

                            BrowserWindow window = _windowControlHelper.GetWindow(WindowType.Main);
                            // Sends a two-element string array instead of a single string, so the
                            // page receives both the item id and the asset.
                            Electron.IpcMain.Send(window, "show_use_dialog_reply", new string[] { item_id, avatar_asset });
                        }
                    }

                }
                catch (Exception e)
                {
                    OutputErrorException("exchange_item", e, true);
                }
            });
        }

        /// <summary>
        /// Loads shop items in the user's language, caches the ShopInfo and sends it with the
        /// shop's localized labels on "update_shop". Returns false after any error, which stops
        /// FirstInit.
        /// </summary>
        public async Task<bool> GetShop()
        {
            var api_url = "/api/shop/get_items";
            try
            {
                _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
                var accid = _userSettingDataHelper.GetAccId();
                var response = await _protocolRequester.Request<GetShopItemsRequestModel, GetShopItemsResponseModel>(api_url, new GetShopItemsRequestModel
                {
                    acc_id = accid
                    ,
                    language_type = _userSettingDataHelper.GetLanguage(true).Value

                });
                _userSettingDataHelper.SetShopInfo(response.shopInfo);
                ShopModel shopModel = new ShopModel
                {
                    info = response.shopInfo,
                localize = GetShopLocalize()
                };
                string resultJson = JsonUtility.SerializeToString(shopModel);
                SendIpcMainWindow("update_shop", resultJson);

                return true;

            }
            catch (ApiException apiException)
            {
                bool isContinue = await CommonCheckApiExceptionAsync(apiException);
                if (!isContinue)
                {
                    return false;
                }
                await _windowControlHelper.ShowDebugErrorDialog(
                    _localizer.GetString(_default_error_prefix + apiException.Message)
                    , null
                );
            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }
            return false;
        }

        /// <summary>
        /// Exchanges one item. The cache is updated with the item id the server returns, and the
        /// returned coin balance replaces the stored one. Returns null after any error.
        /// </summary>
        private async Task<ExchangeShopItemResponseModel> ExchangeShopItem(string item_id)
        {
            var api_url = "/api/shop/exchange_item";
            try
            {
                _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
                var accid = _userSettingDataHelper.GetAccId();
                var response = await _protocolRequester.Request<ExchangeShopItemRequestModel, ExchangeShopItemResponseModel>(api_url, new ExchangeShopItemRequestModel
                {
                    acc_id = accid
                    ,
                    item_id = item_id
                });

                _userSettingDataHelper.ExchangeShopItem(response.item_id);
                UpdateCoin(response.coin);

                return response;

            }
            catch (ApiException apiException)
            {
                bool isContinue = await CommonCheckApiExceptionAsync(apiException);
                if (!isContinue)
                {
                    return null;
                }
                await _windowControlHelper.ShowDebugErrorDialog(
                    _localizer.GetString(_default_error_prefix + apiException.Message)
                    , null
                );

            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }

            return null;
        }

        /// <summary>
        /// Read, modify, write: only coin changes in the stored achievement info, and then the
        /// whole object is sent to the page.
        /// </summary>
        private void UpdateCoin(int coin)
        {
            var coinInfo = _userSettingDataHelper.GetAchievementInfo();
            coinInfo.coin = coin;
            _userSettingDataHelper.SetAchievementInfo(coinInfo);
            string result = JsonUtility.SerializeToString(coinInfo);
            SendIpcMainWindow("update_achievement", result);
        }

        /// <summary>
        /// Maps each of the eleven shop label keys to its localized text. Dictionary.Add throws on
        /// a repeated key, so each key may appear only once in the list.
        /// </summary>
        private Dictionary<string,string> GetShopLocalize()
        {
            Dictionary<string, string> resource = new Dictionary<string, string>();
            List<string> lStr = new List<string>
            { "l_coin_detail_exchange",
              "l_coin_detail_use",
              "l_coin_detail_release",
              "l_coin_button_exchange",
              "l_coin_button_use",
              "l_coin_button_release",
              "l_coin_confirm_exchange",
              "l_coin_confirm_use",
              "l_coin_confirm_release",
              "l_coin_button_detail",
              "l_coin_detail_coincost"
            };
            foreach (var s in lStr)
            {
                resource.Add(s, _localizer.GetString(s));
            }
            return resource;
        }

        #endregion Shop Event

        #region Profile Event

        private void ElectronEventBindProfile()
        {
            OnUiEvent("change_profile", async args => await UpdateProfile((string)args));

            OnUiEvent("change_community_state", args =>
            {
                // args is the numeric value as text. int.Parse throws on non-numeric text, and
                // Enum.ToObject accepts numbers with no matching member, so "99" would still reach
                // UpdateComunityState.
                CommunityState state = (CommunityState)Enum.ToObject(typeof(CommunityState) , int.Parse((string)args));
                UpdateComunityState(state);
            });
        }


        /// <summary>
        /// プロフィール情報取得
        /// /launcher/profile-get　の表示用処理
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetProfile()
        {
            // Fetches the account and caches it along with its related lists and flags. It then
            // sends a trimmed profile to the main window and, if it is open, the social window.
            // Returns false after any error, which stops FirstInit.
            var api_url = "/api/account/info";
            _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
            try
            {
                var accId = _userSettingDataHelper.GetAccId();
                var response = await _protocolRequester.Request<GetAccountRequestModel, GetAccountResponseModel>(api_url, new GetAccountRequestModel
                {
                    acc_id = accId
                });


                //表示を4桁-にしたい
                string[] disp_friend_code = StringUtility.SizeSplit(response.account.friend_code, 4);
                // The dashed code replaces the original before SetAccountData runs, so both the
                // cached account and the profile sent to the page hold the dashed form. The pieces
                // come from StringUtility.SizeSplit with size 4.
                response.account.friend_code = String.Join("-", disp_friend_code);

                //コミュニティの状態を算出(Offline表示は特別区分)
                CommunityState dispCommunityState = SocialUtility.GetDispCommunityState( response.account.community_state_disclosure , CommunityState.Online);

                //Jsonで送らない、GUIに送る際にLocalize
                _userSettingDataHelper.SetAccountData(response.account , response.launcher_id); // 取得したAccountも保存しておく
                _userSettingDataHelper.SetcommunityState(dispCommunityState);

                // FirstInit sets this flag again after the shop loads; here it is set as soon as
                // the profile is cached.
                _userSettingDataHelper.SetAccountDataComplete(true);
                _userSettingDataHelper.SetAccountContentList(response.account_content_list);
                _userSettingDataHelper.SetProgressMessageInfo(response.progress_message);
                _userSettingDataHelper.SetAchievementInfo(response.achievementInfo);

                _userSettingDataHelper.SetRequiredChatTermsAgree(response.required_chat_terms_agree);

                _userSettingDataHelper.SetAccountContentUniqueConfigList(response.unique_config);

                _userSettingDataHelper.SetMailAuth(response.ocean_mailauth,response.account_mailauth);

                // ランチャー画面用にDTO変換
                GetProfileModel getProfileModel = new GetProfileModel();
                var account = response.account;
                // Only these account fields reach the page.
                getProfileModel.account = new BaseAccount
                {
                    acc_id = account.acc_id,
                    name = account.name,
                    source_url = account.source_url,
                    avatar_id = account.avatar_id,
                    friend_code = account.friend_code,
                    comment = account.comment
                };
                getProfileModel.community_state_disclosure = account.community_state_disclosure;
                // The profile is marked as the user's own, so friendType stays null.
                getProfileModel.isMyProfile = true;
                getProfileModel.friendType = null;
                getProfileModel.communityState = _userSettingDataHelper.GetCommunityState();
                getProfileModel.account_content_list = _userSettingDataHelper.GetAccountContentDispList(null, true);
                getProfileModel.progress_message = _userSettingDataHelper.GetProgressMessageInfoDisp(null, true);
                getProfileModel.achievementInfo = _userSettingDataHelper.GetAchievementInfo();
                getProfileModel.unique_config = _userSettingDataHelper.GetAccountContentUniqueConfigList();
                string getProfileModelJson = JsonUtility.SerializeToString(getProfileModel);
                SendIpcMainWindow("update_profile", getProfileModelJson);
                // The social window receives the same JSON if it is open.
                SendIpcSocialWindow("update_profile", getProfileModelJson);

                return true;

            }
            catch (ApiException apiException)
            {
                // 共通処理
                bool isContinue = await CommonCheckApiExceptionAsync(apiException);
                if (!isContinue)
                {
                    return false;
                }
                await _windowControlHelper.ShowDebugErrorDialog(
                    _localizer.GetString(_default_error_prefix + apiException.Message)
                    , null
                );
            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }

            return false;

        }

        /// <summary>
        /// プロフィール情報 更新
        /// </summary>
        /// <returns></returns>
        public async Task UpdateProfile(string update_data)
        {
            // Applies one profile change from the page. On success it sends the API update, a hub
            // notification for fields other users see, a fresh GetProfile and a success result. On
            // failure it picks an error message, reads the field's previous value back from the
            // cached account, and sends it with isSuccess false.
            var api_url = "/api/account/update";
            string errorFromType = null;

            // コミュの表示に必要な情報
            UpdateAccountRequestModel.UpdateAccountItem item = null;


            try
            {
                _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");

                //設定した値をLauncher側設定に反映したいので、
                //GUIからのパラメータをここで作る
                //form形式ならオブジェクトにparamを渡せるが、今回動的に変更するので、一旦Stringで受けて、オブジェクトにマッピング
                item = JsonUtility.DeserializeFromJsonString<UpdateAccountRequestModel.UpdateAccountItem>(update_data);


                UpdateAccountRequestModel model = new UpdateAccountRequestModel {
                    acc_id = _userSettingDataHelper.GetAccId()
                };

                model.update_list = new List<UpdateAccountRequestModel.UpdateAccountItem>
                {
                    item
                };

                await _protocolRequester.Request<UpdateAccountRequestModel, UpdateAccountResponseModel>(api_url, model);


                //アップデートの中身によって通知先を変える
                GeneralServerHubMethod? webSocketEvent = null;
                string webSocketParam = string.Empty;
                // name, avatar_id, comment and disclosure_scope notify with SendProfile and an
                // empty parameter. community_state_disclosure sends SendLoginStateSettings with
                // the new value. Any other type, such as mailauth, sends no hub message.
                switch (item.update_type)
                {
                    case AccountUpdateType.name:
                    case AccountUpdateType.avatar_id:
                    case AccountUpdateType.comment:
                    case AccountUpdateType.disclosure_scope:
                        {
                            webSocketEvent = GeneralServerHubMethod.SendProfile;
                            webSocketParam = "";
                            break;
                            }

                    case AccountUpdateType.community_state_disclosure:
                        {
                            webSocketEvent = GeneralServerHubMethod.SendLoginStateSettings;
                            webSocketParam = item.value;
                            break;
                        }
                }

                if (webSocketEvent.HasValue)
                    {

                        // プロフィール更新通知を送る
                        _signal.Send(HubType.general, webSocketEvent.Value, _userSettingDataHelper.GetAccId(), webSocketParam);
                    }

                // アカウント最新情報再取得して送信
                await Task.Run(async () =>
                {
                    // This is awaited, so the refreshed profile is sent before the setting result
                    // below.
                    await GetProfile();
                });

                if (item.update_type == AccountUpdateType.name || item.update_type == AccountUpdateType.comment)
                {
                    // For example, a name change gets "l_setting_result_success_msg" formatted
                    // with the localized "l_setting_username"; other types get the default empty
                    // message.
                    var targetString = (item.update_type == AccountUpdateType.comment) ? "l_setting_comment" : "l_setting_username";
                    var successMsg = _localizer.GetString("l_setting_result_success_msg", _localizer.GetString(targetString));
                    SendSettingResult(item.update_type.ToString(), item.value, null, true, successMsg);


                }else {
                    SendSettingResult(item.update_type.ToString(), item.value);
                }

                return;

            }
            // ApiExceptionはServerから返るErrorCodeに基づくエラーが来る
            catch (ApiException apiException)
            {
                // 共通処理
                bool isContinue = await CommonCheckApiExceptionAsync(apiException);
                if (!isContinue)
                {
                    return;
                }
                var error = apiException.ErrorCode;
                // Length errors pass the limits into the message: the name message gets
                // AccountDefine.NameMinLength and NameMaxLength, and the comment message gets
                // CommentMaxLength.
                if (error == ErrorCode.AccountNameOverLimit)
                {
                    errorFromType = _localizer.GetString(_default_error_prefix + apiException.Message, AccountDefine.NameMinLength, AccountDefine.NameMaxLength);
                }
                else if (error == ErrorCode.AccountCommentOverLimit)
                {
                    errorFromType = _localizer.GetString(_default_error_prefix + apiException.Message, AccountDefine.CommentMaxLength);
                }
                else
                {
                    errorFromType = GetErrorMsg(apiException.Message, null, "e_error_common_update");
                }
            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
                errorFromType = _localizer.GetString("e_error_common_update");
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }

            // Reached after a handled error that the shared check let continue. If deserialization
            // failed, item is still null, so item.update_type throws, the catch below logs it, and
            // the page gets no result.
            try
            {
                // 更新が失敗する場合は、アップデート前のデータをGUIに送る
                // エラーの場合は、以前の値をDBから取得
                var data = _userSettingDataHelper.GetAccountData();
                // name and comment have no case here, so they go back with the value the user
                // submitted.
                switch (item.update_type)
                {
                    case AccountUpdateType.avatar_id:
                        item.value = data.avatar_id;
                        break;

                    case AccountUpdateType.community_state_disclosure:
                        // Enum values go back as their number text; for example, a member whose
                        // value is 2 becomes "2".
                        item.value = ((int)data.community_state_disclosure).ToString();
                        break;

                    case AccountUpdateType.disclosure_scope:
                        item.value = ((int)data.disclosure_scope).ToString();
                        break;
                    case AccountUpdateType.mailauth:
                        var mailauth = _userSettingDataHelper.IsAccountMailAuth();
                        item.value = mailauth ? "true" : "false";
                    break;

                }

                // プロフィールの個別Update失敗時
                SendSettingResult(item.update_type.ToString(), item.value, null, false, errorFromType);
            }
            catch (Exception e)
            {
                OutputErrorException("UpdateProfile ErrorResponse", e, false);
                return;
            }
        }

        /// <summary>
        /// 実績/アバター一覧取得 ※プロフィールIDと値段一覧
        /// </summary>
        /// <param name="sendIpc">取得結果を画面に送るか</param>
        /// <returns></returns>
        public async Task<bool> GetAvatarList(bool sendIpc = false)
        {
            // Loads the avatar list, using GetLanguage(false) rather than the true used elsewhere,
            // and caches it. It sends the list on "update_avatar_list" only when sendIpc is true.
            var api_url = "/api/avatar/list";
            try
            {
                _logger.LogDebug("[API] " + api_url + " start ----------------------------------------");
                var accid = _userSettingDataHelper.GetAccId();
                LanguageDefine language = _userSettingDataHelper.GetLanguage(false).Value;
                var response = await _protocolRequester.Request<GetUserAvatarListRequestModel, GetUserAvatarListResponseModel>(api_url, new GetUserAvatarListRequestModel
                {
                    acc_id = accid,
                    language = language
                });
                _userSettingDataHelper.SetAvatarList(response.avatar_list);

                if (sendIpc)
                {
                    string resultJson = JsonUtility.SerializeToString(response);
                    SendIpcMainWindow("update_avatar_list", resultJson);
                }

                return true;

            }
            catch (ApiException apiException)
            {
                bool isContinue = await CommonCheckApiExceptionAsync(apiException);
                if (!isContinue)
                {
                    return false;
                }
                await _windowControlHelper.ShowDebugErrorDialog(
                    _localizer.GetString(_default_error_prefix + apiException.Message)
                    , null
                );

            }
            catch (Exception e)
            {
                OutputErrorException("API(" + api_url + ")", e, true);
            }
            finally
            {
                _logger.LogDebug("[API] " + api_url + " end ----------------------------------------");
            }

            return false;

        }

        #endregion Profile Event

        #region CommunityState
        /// <summary>
        /// Sends the chosen state to the general hub for this account. state.ToString gives the
        /// member name, or the number as text for a value with no member.
        /// </summary>
        public void UpdateComunityState(CommunityState state)
        {
            _signal.Send(HubType.general, GeneralServerHubMethod.SendLoginState, _userSettingDataHelper.GetAccId(), state.ToString());

        }
    #endregion
    }

}
