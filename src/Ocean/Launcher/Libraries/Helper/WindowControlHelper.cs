/*
 * Tracks the launcher's Electron windows in a dictionary keyed by name (a WindowType name or a
 * fixed page name), and shows dialogs one at a time, each in a window of its own. Every window is
 * made through CreateWindow, which creates one window at a time, registers it before loading its
 * URL and replaces any window already under that name. Windows close in two ways: CloseWindows
 * unregisters them first, so their close events are ignored; a user close goes to WindowClosed,
 * which cleans up and may quit the app. A dialog enters through OpenDialog and waits its turn on a
 * semaphore. EndDialog ends it exactly once, whether the end comes from the page's selection
 * (DialogSelect), from its window closing or from its window failing to open. _lock guards the
 * window dictionary and the current-dialog fields, which all these paths share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElectronNET.API;
using ElectronNET.API.Entities;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Ocean.Commons;
using Ocean.Commons.Defines;
using Ocean.Launcher.Models;
using Ocean.Launcher.Resources;

namespace Ocean.Launcher.Libraries.Helper
{
    /// <summary>
    /// ウィンドウとダイアログの管理。ウィンドウは種類毎に１つ(WindowTypeの無いウィンドウはページ名毎)。
    /// ダイアログは１つずつ表示し、表示中に来たダイアログは前のダイアログが閉じるまで待つ。
    /// </summary>
    public class WindowControlHelper : IWindowControlHelper
    {
        /// <summary>
        /// IPC channel the dialog page sends its choice on; OpenDialog registers DialogSelect on it
        /// again for each dialog.
        /// </summary>
        private const string DialogSelectChannel = "dialog_select";

        private readonly ILogger<WindowControlHelper> _logger;
        private readonly IStringLocalizer<SharedResource> _localizer;
        /// <summary>
        /// Guards _windows and the current-dialog fields (_dialogModel, _dialogCallback,
        /// _dialogEnd, _dialogCount); Electron calls are made outside it.
        /// </summary>
        private readonly object _lock = new object();
        // 開いているウィンドウ(WindowType名 or ページ名 => ウィンドウ)
        private readonly Dictionary<string, BrowserWindow> _windows = new Dictionary<string, BrowserWindow>();
        // ElectronNETのCreateWindowAsyncは同時に呼ぶと結果を取り違えるので１つずつ
        private readonly SemaphoreSlim _createLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Held by the dialog being shown: OpenDialog takes it and only EndDialog releases it, so a
        /// queued OpenDialog waits here until the previous dialog ends.
        /// </summary>
        private readonly SemaphoreSlim _dialogLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Data of the current dialog, which the dialog page reads through GetDialogData; it is
        /// left in place after the dialog ends.
        /// </summary>
        private DialogModel _dialogModel;
        private Action<DialogButtonSelect, string> _dialogCallback;
        /// <summary>
        /// Completion of the current dialog; its identity marks which dialog is current, so
        /// EndDialog and DialogSelect can tell a stale end from the current one.
        /// </summary>
        private TaskCompletionSource<bool> _dialogEnd;
        // 表示中と表示待ちのダイアログ数
        private int _dialogCount;

        /// <summary>
        /// Set from outside; while true, a dialog marked appQuit does not quit the app when it
        /// finishes.
        /// </summary>
        private bool _appQuitPause;
        /// <summary>
        /// Once AppBeforeQuit sets it, nothing clears it: no new windows or dialogs open, and
        /// QuitIfNoWindow no longer quits.
        /// </summary>
        private bool _appBeforeQuit;
        /// <summary>
        /// This flag and the next are set from outside, and EndDialog resets both whenever a dialog
        /// ends.
        /// </summary>
        private bool _trayDialogFlag;
        private bool _hideAppDialogFlag;
        /// <summary>
        /// Makes PickShortCutCuid read the command line only on its first call.
        /// </summary>
        private bool _shortCutCuidPicked;

        /// <summary>
        /// メインウィンドウを閉じた時(本人操作)の処理
        /// </summary>
        public Func<Task> MainWindowClosed { get; set; }

        public WindowControlHelper(ILogger<WindowControlHelper> logger, IStringLocalizer<SharedResource> localizer)
        {
            _logger = logger;
            _localizer = localizer;
            // ウィンドウを全部閉じてもタスクトレイに残る
            Electron.WindowManager.IsQuitOnWindowAllClosed = false;
        }

        #region Window

        public BrowserWindow GetWindow(WindowType type)
        {
            lock (_lock)
            {
                // Gives null when no window is registered under the type's name, which includes
                // after that window has closed.
                return _windows.TryGetValue(type.ToString(), out var window) ? window : null;
            }
        }

        public bool ExistWindow(WindowType type) => GetWindow(type) != null;

        public Task CloseWindow(WindowType type)
        {
            // Goes through CloseWindows, so no after-close handling (MainWindowClosed, quitting
            // when nothing is left) runs for this window.
            CloseWindows(name => name == type.ToString());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Closes every registered window, a shown dialog included, which ends that dialog without
        /// its callback.
        /// </summary>
        public void RootWindowClose() => CloseWindows(name => true);

        public Task<BrowserWindow> CreateLoginWindow(string page = "/Login/Index")
            => CreateWindow(WindowType.Login.ToString(), page, new BrowserWindowOptions { Width = 1000, Height = 700 });

        public async Task<BrowserWindow> CreateLoginChildWindow(string url, bool isContentLogin = false)
        {
            var parent = GetWindow(isContentLogin ? WindowType.ContentLogin : WindowType.Login);
            // The parent is the content login window or the login window; if that window is not
            // open, the child is created without a parent.
            return await CreateWindow(WindowType.LoginInner.ToString(), url, new BrowserWindowOptions { Width = 900, Height = 640 }, parent);
        }

        public Task<BrowserWindow> CreateLogoutWindow(string url)
            => CreateWindow(WindowType.Logout.ToString(), url, new BrowserWindowOptions());

        public async Task<BrowserWindow> CreateMainWindow()
        {
            // コンテンツ一覧取得後にHomeControllerが表示する
            return await CreateWindow(WindowType.Main.ToString(), "/Home/Index", new BrowserWindowOptions { Width = 1280, Height = 760, Show = false });
        }

        /// <summary>
        /// Modal over the main window; if Main is not open, GetWindow gives null and the install
        /// window has no parent.
        /// </summary>
        public Task CreateInstallWindow(string cuid)
            => CreateWindow(WindowType.Install.ToString(), "/Install/Index?cuid=" + cuid, new BrowserWindowOptions { Width = 900, Height = 600, Modal = true }, GetWindow(WindowType.Main));

        public Task CreateContentLoginWindow(string cuid)
            => CreateWindow(WindowType.ContentLogin.ToString(), "/ContentLogin/Index?cuid=" + cuid, new BrowserWindowOptions { Width = 1000, Height = 700 });

        public Task<BrowserWindow> CreateSocialWindow(string param)
            => CreateWindow(WindowType.Social.ToString(), "/Social/Index?param=" + param, new BrowserWindowOptions());

        public async Task LauncherUpdateMode(string contents)
        {
            // Null contents gives the bare page; otherwise contents = abc, for example, gives
            // /LauncherUpdate/Index?contents=abc.
            var page = "/LauncherUpdate/Index" + (contents == null ? "" : "?contents=" + contents);
            await CreateWindow(WindowType.Update.ToString(), page, new BrowserWindowOptions());
            // アップデート中は他のウィンドウを閉じる(ダイアログは残す)
            CloseWindows(name => name != WindowType.Update.ToString() && name != WindowType.Dialog.ToString());
        }

        public Task CreateTermsWindow(string url) => CreateWindow("Terms", url, new BrowserWindowOptions());

        public Task CreateSocialTermsWindow() => CreateWindow("SocialTerms", "/Social/Terms", new BrowserWindowOptions());

        public Task CreateShopWindow() => CreateWindow("Shop", "/Shop/Index", new BrowserWindowOptions());

        public Task CreateAchievementWindow(string param)
            => CreateWindow("Achievement", "/Achievement/Index?param=" + param, new BrowserWindowOptions());

        public Task CreateReleseNotesWindow() => CreateWindow("ReleaseNotes", "/ReleaseNotes/Index", new BrowserWindowOptions());

        /// <summary>
        /// ウィンドウ生成。登録してからURLを読み込む(ページ側のGetWindowに間に合うように)。
        /// 同じ名前のウィンドウがあれば閉じる。失敗時はnull。
        /// </summary>
        private async Task<BrowserWindow> CreateWindow(string name, string url, BrowserWindowOptions options, BrowserWindow parent = null)
        {
            // After AppBeforeQuit no window is created, and callers get null, the same as for a
            // failed creation.
            if (_appBeforeQuit)
            {
                return null;
            }
            if (url.StartsWith("/"))
            {
                url = $"http://localhost:{BridgeSettings.WebPort}" + url;
            }
            _logger.LogDebug("[CreateWindow] " + name + " => " + url);
            // QuitIfNoWindow also reads this lock: while a creation holds it, the app is not quit
            // for lack of windows.
            await _createLock.WaitAsync();
            try
            {
                // X,Yを指定しないとElectronNETは既定値の項目(ContextIsolation = false)を送らないので、指定してから中央に移動
                // (全項目が送られるので、ElectronNETの既定値0のZoomFactorも指定)
                options.WebPreferences = new WebPreferences { NodeIntegration = true, ContextIsolation = false, ZoomFactor = 1 };
                options.X = 0;
                options.Y = 0;
                var window = await Electron.WindowManager.CreateWindowAsync(options, "");
                window.Center();
                if (parent != null)
                {
                    window.SetParentWindow(parent);
                }
                // Hooked up before registration, so a user close of this window reaches
                // WindowClosed even after a newer window has replaced it; WindowClosed then
                // ignores it.
                window.OnClosed += () => WindowClosed(name, window);
                BrowserWindow old;
                // The new window replaces the old one under the name before the old one closes, so
                // the old window's close event finds a different Id and is ignored.
                lock (_lock)
                {
                    _windows.TryGetValue(name, out old);
                    _windows[name] = window;
                }
                old?.Close();
                window.LoadURL(url);
                _logger.LogDebug("[CreateWindow] " + name + " id => " + window.Id);
                return window;
            }
            catch (Exception e)
            {
                // Any failure is logged and gives null; OpenDialog, for one, treats null as its
                // dialog failing to open.
                _logger.LogError(e, "[CreateWindow Error] " + name);
                return null;
            }
            finally
            {
                // Released in finally, so a failed creation does not block later ones.
                _createLock.Release();
            }
        }

        /// <summary>
        /// プログラムから閉じる(一覧から外してから閉じるので、閉じた後の処理はしない)
        /// </summary>
        private void CloseWindows(Func<string, bool> target)
        {
            List<KeyValuePair<string, BrowserWindow>> closing;
            lock (_lock)
            {
                // Removing the windows first means the OnClosed events these closes raise find no
                // registration, and WindowClosed does nothing for them.
                closing = _windows.Where(w => target(w.Key)).ToList();
                closing.ForEach(w => _windows.Remove(w.Key));
            }
            foreach (var w in closing)
            {
                _logger.LogDebug("[CloseWindow] " + w.Key + " id => " + w.Value.Id);
                if (w.Key == WindowType.Dialog.ToString())
                {
                    // A dialog closed by code ends without its callback and without
                    // DialogFinished, so its appQuit is not applied.
                    EndDialog(_dialogEnd);
                }
                w.Value.Close();
            }
        }

        /// <summary>
        /// 本人が閉じた(または親ウィンドウと一緒に閉じた)ウィンドウの後処理
        /// </summary>
        private void WindowClosed(string name, BrowserWindow window)
        {
            lock (_lock)
            {
                // Ignores windows that CloseWindows already unregistered, and windows that
                // CreateWindow replaced under the same name (their Id no longer matches).
                if (!_windows.TryGetValue(name, out var registered) || registered.Id != window.Id)
                {
                    return;
                }
                _windows.Remove(name);
            }
            _logger.LogDebug("[WindowClosed] " + name + " id => " + window.Id);
            if (name == WindowType.Dialog.ToString())
            {
                // 選択せずに閉じたダイアログはコールバックしない
                var info = _dialogModel.displayInfo;
                // EndDialog gives false if the dialog already ended, so DialogFinished runs only
                // when this close is what ended it.
                if (EndDialog(_dialogEnd))
                {
                    DialogFinished(info);
                }
                return;
            }
            if (name == WindowType.Main.ToString() && MainWindowClosed != null)
            {
                // Run on the thread pool, so the close handler does not wait for MainWindowClosed
                // to finish.
                Task.Run(MainWindowClosed);
            }
            QuitIfNoWindow();
        }

        /// <summary>
        /// タスクトレイが無く、ウィンドウもダイアログも無くなったらアプリを終了する
        /// </summary>
        private void QuitIfNoWindow()
        {
            lock (_lock)
            {
                // Any registered window, any shown or queued dialog, or a window still being
                // created keeps the app running; after AppBeforeQuit this method never quits.
                if (_appBeforeQuit || _windows.Count > 0 || _dialogCount > 0 || _createLock.CurrentCount == 0)
                {
                    return;
                }
            }
            // With tray menu items present, the app stays alive in the tray with no windows.
            if (Electron.Tray.MenuItems.Count == 0)
            {
                _logger.LogDebug("[QuitIfNoWindow] no window, no tray => quit");
                Electron.App.Quit();
            }
        }

        #endregion

        #region Dialog

        public Task ShowDialog(DialogDisplayInfo info, Action<DialogButtonSelect> callback, bool isAsync = true)
            => OpenDialog(info, (select, param) => callback(select), isAsync);

        public Task ShowDialog(DialogDisplayInfo info, Action<DialogButtonSelect, string> callback, bool isAsync = true)
            => OpenDialog(info, callback, isAsync);

        public async Task ShowDebugErrorDialog(string message, WindowType? parent = null)
        {
            // isAsync is true, so this returns once the alert is shown, not when it is dismissed.
            await OpenDialog(new DialogDisplayInfo
            {
                title = _localizer["e_error_title"],
                message = message,
                type = DialogType.Alert,
                level = DialogLevel.Error,
                parent = parent,
            }, (select, param) =>
            {
                // 何もしない
            }, true);
        }

        public DialogModel GetDialogData() => _dialogModel;

        /// <summary>
        /// isAsync true: 表示したら戻る / false: 選択されてコールバックが終わるまで待つ
        /// </summary>
        private async Task OpenDialog(DialogDisplayInfo info, Action<DialogButtonSelect, string> callback, bool isAsync)
        {
            // Returns at once without counting the dialog, and the callback never runs.
            if (_appBeforeQuit)
            {
                return;
            }
            lock (_lock)
            {
                // Counted before waiting, so IsPolingPause and QuitIfNoWindow already see a queued
                // dialog.
                _dialogCount++;
            }
            // 表示中のダイアログが閉じるまで待つ
            await _dialogLock.WaitAsync();
            // RunContinuationsAsynchronously keeps a caller awaiting end.Task (isAsync false) from
            // running inline inside EndDialog before EndDialog releases _dialogLock.
            var end = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_lock)
            {
                // The three fields are set together under _lock, so DialogSelect and EndDialog
                // always read the same dialog.
                _dialogModel = new DialogModel { displayInfo = info };
                _dialogCallback = callback;
                _dialogEnd = end;
            }
            _logger.LogDebug($"[ShowDialog] {info.type} {info.level} parent => {info.parent} title => {info.title}");
            // Clearing first leaves exactly one DialogSelect handler on the channel, so one choice
            // triggers one callback.
            Electron.IpcMain.RemoveAllListeners(DialogSelectChannel);
            Electron.IpcMain.On(DialogSelectChannel, DialogSelect);
            // If the parent window is not open, the dialog is created without a parent.
            var parent = info.parent.HasValue ? GetWindow(info.parent.Value) : null;
            var window = await CreateWindow(WindowType.Dialog.ToString(), "/Dialog/Index", new BrowserWindowOptions { Width = 520, Height = 320 }, parent);
            // If the window could not be made (for example after AppBeforeQuit), the dialog ends
            // at once and frees the queue; the callback does not run.
            if (window == null)
            {
                EndDialog(end);
            }
            // With isAsync false the caller waits until end completes; DialogSelect completes it
            // only after the callback has returned.
            if (!isAsync)
            {
                await end.Task;
            }
        }

        /// <summary>
        /// ダイアログページからの選択 {"select": "Yes|Cancel|Change", "param": フォルダ or null}
        /// </summary>
        private void DialogSelect(object args)
        {
            // A payload such as {"select":"yes","param":null} gives Yes, since the enum parse
            // below ignores case; a null args is passed on as an empty string.
            var result = JsonUtility.ToObj<Dictionary<string, string>>(args?.ToString() ?? "");
            Action<DialogButtonSelect, string> callback;
            TaskCompletionSource<bool> end;
            DialogDisplayInfo info;
            lock (_lock)
            {
                callback = _dialogCallback;
                end = _dialogEnd;
                info = _dialogModel?.displayInfo;
            }
            // end is null when no dialog is current, so late or malformed selections are only
            // logged.
            if (end == null || result == null || !result.TryGetValue("select", out var value)
                || !Enum.TryParse(value, true, out DialogButtonSelect select))
            {
                _logger.LogDebug("[Dialog Select] ignored => " + args);
                return;
            }
            result.TryGetValue("param", out var param);
            _logger.LogDebug($"[Dialog Select] {select} param => {param}");
            try
            {
                // A callback that throws is logged, and the dialog still closes and ends.
                callback(select, param);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "[Dialog Callback Error]");
            }
            // フォルダ選択の「変更」はダイアログを閉じない(後のOKで保存)
            if (select == DialogButtonSelect.Change && info.type == DialogType.DirectorySelect)
            {
                return;
            }
            BrowserWindow window = null;
            lock (_lock)
            {
                // コールバック内で閉じられていなければ閉じる
                if (_dialogEnd == end && _windows.TryGetValue(WindowType.Dialog.ToString(), out window))
                {
                    _windows.Remove(WindowType.Dialog.ToString());
                }
            }
            // The window is closed after its removal, so WindowClosed ignores this close and does
            // not handle the dialog's end a second time.
            window?.Close();
            // EndDialog gives false if the callback has already ended this dialog; DialogFinished
            // below still runs for the user's choice.
            EndDialog(end);
            DialogFinished(info);
        }

        /// <summary>
        /// ダイアログ終了(待っている次のダイアログへ)。既に終わっていればfalse
        /// </summary>
        private bool EndDialog(TaskCompletionSource<bool> end)
        {
            // Checking and clearing under _lock ends each dialog once, whichever of DialogSelect,
            // WindowClosed, CloseWindows or OpenDialog gets here first; any other end is refused.
            lock (_lock)
            {
                if (end == null || _dialogEnd != end)
                {
                    return false;
                }
                _dialogEnd = null;
                _dialogCallback = null;
                _dialogCount--;
                _trayDialogFlag = false;
                _hideAppDialogFlag = false;
            }
            // Completing end first wakes a waiting non-async OpenDialog; the release then lets the
            // next queued dialog show.
            end.TrySetResult(true);
            _dialogLock.Release();
            return true;
        }

        /// <summary>
        /// 本人の操作でダイアログが終わった後: appQuitならアプリ終了
        /// </summary>
        private void DialogFinished(DialogDisplayInfo info)
        {
            // appQuit quits at once, even with other windows open, unless SetAppQuitPause(true) is
            // in effect; in that case only the no-window check applies.
            if (info.appQuit && !_appQuitPause)
            {
                _logger.LogDebug("[Dialog] appQuit");
                Electron.App.Quit();
                return;
            }
            QuitIfNoWindow();
        }

        public async Task<string> ShowSelectDirctoryWindow(BrowserWindow parent, string defaultPath)
        {
            // Without a parent window no dialog is shown; the empty string means no folder was
            // chosen, the same as a cancel.
            if (parent == null)
            {
                return "";
            }
            var paths = await Electron.Dialog.ShowOpenDialogAsync(parent, new OpenDialogOptions
            {
                Properties = new[] { OpenDialogProperty.openDirectory },
                DefaultPath = defaultPath,
            });
            // Only the first selected folder is used; a cancel gives an empty string.
            return paths?.FirstOrDefault() ?? "";
        }

        #endregion

        #region Flags

        public bool IsPolingPause()
        {
            lock (_lock)
            {
                // True while quitting, and while any dialog is shown or waiting, since
                // _dialogCount counts both.
                return _appBeforeQuit || _dialogCount > 0;
            }
        }

        public void SetAppQuitPause(bool pause) => _appQuitPause = pause;

        public bool IsTrayDialogFlag() => _trayDialogFlag;

        public void SetTrayDialogFlag(bool flag) => _trayDialogFlag = flag;

        public bool IsHideAppDialogFlag() => _hideAppDialogFlag;

        public void SetHideAppDialogFlag(bool flag) => _hideAppDialogFlag = flag;

        public void AppBeforeQuit()
        {
            _logger.LogDebug("[AppBeforeQuit]");
            // 終了処理中はウィンドウ・ダイアログを出さない
            _appBeforeQuit = true;
        }

        #endregion

        public void ReserveSystemToast(string message, ToastKey key)
        {
            // key is only written to the log; the notification shows at once, with the localized
            // app name as its title.
            _logger.LogDebug($"[SystemToast] {key} => {message}");
            Electron.Notification.Show(new NotificationOptions(_localizer["app_name"], message));
        }

        public string PickShortCutCuid()
        {
            lock (_lock)
            {
                // Checked and set under _lock, so only the first caller gets the cuid and later
                // callers get an empty string.
                if (_shortCutCuidPicked)
                {
                    return "";
                }
                _shortCutCuidPicked = true;
            }
            // --cuid=xxx or /cuid=xxx
            var prefix = ClientStartArgument.ShortCutCuid + "=";
            // All leading dashes and slashes are trimmed and the prefix is matched ignoring case,
            // so for a prefix P= both --P=abc and /p=abc give abc.
            var arg = Environment.GetCommandLineArgs().Select(a => a.TrimStart('-', '/'))
                .FirstOrDefault(a => a.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            // No matching argument gives an empty string.
            return arg?.Substring(prefix.Length) ?? "";
        }
    }
}
