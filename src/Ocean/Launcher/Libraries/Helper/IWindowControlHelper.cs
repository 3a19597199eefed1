using System;
using System.Threading.Tasks;
using ElectronNET.API;
using Ocean.Launcher.Models;

namespace Ocean.Launcher.Libraries.Helper
{
    /// <summary>
    /// Owns the Electron windows and dialogs.
    /// </summary>
    public interface IWindowControlHelper
    {
        /// <summary>
        /// null when that window is not open.
        /// </summary>
        BrowserWindow GetWindow(WindowType type);
        bool ExistWindow(WindowType type);
        Task CloseWindow(WindowType type);
        /// <summary>
        /// Closes the windows; the app stays in the tray.
        /// </summary>
        void RootWindowClose();

        /// <summary>
        /// Opens the Dialog window and calls back with the button chosen. isAsync true: the task
        /// ends once the dialog is shown; false: it ends after the callback has run.
        /// </summary>
        Task ShowDialog(DialogDisplayInfo info, Action<DialogButtonSelect> callback, bool isAsync = true);
        /// <summary>
        /// DirectorySelect dialog: the callback also gets the folder chosen in the dialog.
        /// </summary>
        Task ShowDialog(DialogDisplayInfo info, Action<DialogButtonSelect, string> callback, bool isAsync = true);
        Task ShowDebugErrorDialog(string message, WindowType? parent = null);
        /// <summary>
        /// Data of the pending dialog (DialogController).
        /// </summary>
        DialogModel GetDialogData();
        /// <summary>
        /// Folder picker; blank when cancelled.
        /// </summary>
        Task<string> ShowSelectDirctoryWindow(BrowserWindow parent, string defaultPath);

        /// <summary>
        /// While true, content-state polling and bridge-disconnect dialogs are skipped.
        /// </summary>
        bool IsPolingPause();
        /// <summary>
        /// true keeps the launcher from quitting during a self-update.
        /// </summary>
        void SetAppQuitPause(bool pause);
        bool IsTrayDialogFlag();
        void SetTrayDialogFlag(bool flag);
        bool IsHideAppDialogFlag();
        void SetHideAppDialogFlag(bool flag);
        void AppBeforeQuit();
        /// <summary>
        /// Opens the Update window; contents = comma-separated cuids or null.
        /// </summary>
        Task LauncherUpdateMode(string contents);
        /// <summary>
        /// OS notification.
        /// </summary>
        void ReserveSystemToast(string message, ToastKey key);

        /// <summary>
        /// The Login window; the first one opens on /Init/Index.
        /// </summary>
        Task<BrowserWindow> CreateLoginWindow(string page = "/Login/Index");
        /// <summary>
        /// The LoginInner child window on a sign-in URL; isContentLogin true for a content sign-in.
        /// </summary>
        Task<BrowserWindow> CreateLoginChildWindow(string url, bool isContentLogin = false);
        /// <summary>
        /// null when the window could not be created.
        /// </summary>
        Task<BrowserWindow> CreateLogoutWindow(string url);
        Task<BrowserWindow> CreateMainWindow();
        Task CreateInstallWindow(string cuid);
        Task CreateContentLoginWindow(string cuid);
        Task CreateTermsWindow(string url);
        Task CreateReleseNotesWindow();
        Task CreateAchievementWindow(string param);
        Task CreateSocialTermsWindow();
        /// <summary>
        /// param "1" opens it at the friend-code search.
        /// </summary>
        Task<BrowserWindow> CreateSocialWindow(string param);
        Task CreateShopWindow();
        /// <summary>
        /// cuid of a start from a content's shortcut; blank otherwise.
        /// </summary>
        string PickShortCutCuid();
    }
}
