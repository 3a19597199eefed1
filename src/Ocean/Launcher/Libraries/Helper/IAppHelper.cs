using System;
using System.Threading.Tasks;
using Ocean.Commons.Client;
using Ocean.Commons.Defines;
using Ocean.Launcher.Models;

namespace Ocean.Launcher.Libraries.Helper
{
    /// <summary>
    /// App-wide state and reactions (quit, maintenance, errors, tray, sign-out), implemented by AppHelper.
    /// </summary>
    public interface IAppHelper
    {
        void AppBeforeQuit();
        Task SendUpdateLauncher(string contents);
        Task FraudAccess();
        Task BridgeServiceDisconnected();
        void MaintenanceMode(string title, string message);
        /// <summary>
        /// Common reaction to an API error. false = handled here (dialog/quit), the caller shows nothing more.
        /// </summary>
        Task<bool> CommonCheckApiException(ApiException ae);
        /// <summary>
        /// Common reaction to a bridge-service error. false = handled here, the caller shows nothing more.
        /// </summary>
        Task<bool> CommonCheckBsExceptionAsync(BsException bs);
        string GetAppVersionStr();
        Task RootWindoCloseDialogConfirm(string title, string message);
        Task AppQuitDialogConfirm(string title, string message, LauncherAction launcherAction = LauncherAction.Quit);
        Task AppUpdateDialogConfirm(string title, string message);
        void SetBrigeServiceAccess(bool stop);
        bool IsStopBrigeServiceAccess();
        bool IsAppBeforeQuit();
        Task CrearCache(string clearDateStr);
        void SetAppStatus(AppStatus appStatus);
        AppStatus GetAppStatus();
        void ClearLoginData();
        Task SocialMaintenance(bool isMaintenance);
        Task SignalSendMaintenance(MaintenanceType maintenanceType, bool isMaintenance);
        /// <summary>
        /// Handles an action pushed by the bridge service.
        /// </summary>
        void BridgeServiceAction(BsAction action, string message);
        Task NoValidContent();
        void NotifyUpdateTotalSetting(string cuid);
        Task<bool> IsSocailMaintenance(bool dialogDisp);
        Task Logout();
        Task<bool> BsGetSettings();
        void SetStartupTray(Action startupTray);
        /// <summary>
        /// Runs the action given to SetStartupTray (shows the tray icon).
        /// </summary>
        void StartupTray();
        /// <summary>
        /// Started from the start-up entry (tray only).
        /// </summary>
        bool isStratupTray();
        void SetIsStartupTray(bool start);
        bool CheckExistsDir(string path, string contentDirName, string beforePath = null);
        Task ShowContentMaintenaceDialog(string cuid);
        Task<bool> QuitApp(bool launcherQuit = false);
        Task HideApp();
        Task RequestBrowserTitleRequestContentExecuteLogSave(string cuid);
        Task WindowStartUpError();
    }
}
