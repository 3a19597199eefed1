using System;
using System.Collections.Generic;
using System.Globalization;
using Ocean.Commons.Client;
using Ocean.Commons.Defines;
using Ocean.Commons.Models.Protocols;
using Ocean.Commons.NamedPipe.Models;
using Ocean.Launcher.Models;

namespace Ocean.Launcher.Libraries.Helper
{
    /// <summary>
    /// Per-user settings and state of the launcher: the account, its settings file, the content
    /// list, shop, profile and achievement caches.
    /// </summary>
    public interface IUserSettingDataHelper : IUserSettingFileHelper, ILoginUserDataHelper
    {
        CultureInfo GetCultureInfo();
        string GetDeviceId();
        DateTime? GetCacheClearDate(string windowsUserName);
        /// <summary>
        /// Clears the account info and the cache-expiry data.
        /// </summary>
        void ClearAccountData();
        void SetInstallDirectory(string cuid, string installDirName);
        void SetSetNoticeToastDateTime(DateTime noticeToastDateTime);

        /// <summary>
        /// Stored install settings of a content; null when there are none.
        /// </summary>
        InstallationInfo GetContentOptionSetting(string cuid);
        /// <summary>
        /// Replaces the install settings with the bridge service's.
        /// </summary>
        void SetBsOptions(List<InstallationInfo> options);
        /// <summary>
        /// null for an unknown cuid.
        /// </summary>
        ContentInfo GetContentInfo(string cuid);
        UserSettingNotification GetNotificationSettings();
        string GetContentLoginCode(string cuid);
        void SetContentLoginCode(string cuid, string code);
        string GetContentStartParams(string cuid);
        bool GetSettingsAutoLogin();

        /// <summary>
        /// Account signed in on the server but not yet loaded (null clears it).
        /// </summary>
        void SetPendingAuthenticationAccId(string accId);
        string GetPendingAuthenticationAccId();
        void SetLoginProggress(LauncherLoginProgress progress);
        /// <summary>
        /// false = the account has no settings file.
        /// </summary>
        bool LoadSettingFileByAccId(string accId);
        void CreateUserSettings(string accId, UserSettingModel settings);
        bool IsFirstStart();
        void SetFirstStart(bool firstStart);
        /// <summary>
        /// The content started last.
        /// </summary>
        string GetDefaultContent();
        void SetDefaultContent(string cuid);
        /// <summary>
        /// true = the content has terms the account has not agreed to.
        /// </summary>
        bool CheckNeedContentTermsAgree(string cuid);
        void SetContentMaintenance(string cuid, bool isMaintenance);

        string GetContentGroupKey();
        bool RequestRereleasenotes();
        /// <summary>
        /// Keeps the content list (PC and browser contents) and the launcher release notes.
        /// </summary>
        void SetContentList(List<Ocean.Commons.Models.Protocols.ContentInfo> contents, LauncherReleaseNotes releaseNotes);
        /// <summary>
        /// Release notes kept from the content list (release notes window).
        /// </summary>
        LauncherReleaseNotes GetLauncherReleaseNotes();
        /// <summary>
        /// The bridge's install settings of every content (settings view).
        /// </summary>
        List<InstallationInfo> GetBsOptions();
        /// <summary>
        /// The account's settings file (settings view).
        /// </summary>
        UserSettingModel GetUserSettings();
        void SetContentAddData(ContentTabResponseModel contentTab);
        void SetContentUniqueConfigList(string cuid, object uniqueConfigs);
        List<UserSettingTheme> GetSettingsTheme();
        /// <summary>
        /// Applies a setting kept by the launcher itself. false = not such a setting (send it to the bridge service).
        /// </summary>
        bool SetUserSettingItem(UpdateSettingItem item);
        /// <summary>
        /// Writes the user settings to disk.
        /// </summary>
        void WriteData();
        bool GetRequiredChatTermsAgree();
        void SetRequiredChatTermsAgree(bool required);
        bool CheckNeedShowReleseNotes();
        void SetReleseNotesDate();
        string GetContentInstallLocation(string cuid);

        ShopInfo GetShopInfo();
        void SetShopInfo(ShopInfo shopInfo);
        /// <summary>
        /// Puts an owned item into use (true) or releases it (false); returns the avatar asset.
        /// </summary>
        string UseShopItem(string itemId, bool use);
        /// <summary>
        /// Marks the item as exchanged.
        /// </summary>
        void ExchangeShopItem(string itemId);

        void SetAccountDataComplete(bool complete);
        AchievementInfo GetAchievementInfo();
        void SetAchievementInfo(AchievementInfo info);
        void SetAccountData(AccountInfo account, string launcherId);
        AccountInfo GetAccountData();
        void SetcommunityState(CommunityState state);
        CommunityState GetCommunityState();
        void SetAccountContentList(object accountContentList);
        void SetProgressMessageInfo(object progressMessage);
        void SetAccountContentUniqueConfigList(object uniqueConfig);
        object GetAccountContentUniqueConfigList();
        void SetMailAuth(bool oceanMailAuth, bool accountMailAuth);
        object GetAccountContentDispList(string accId, bool flag);
        object GetProgressMessageInfoDisp(string accId, bool flag);
        bool IsAccountMailAuth();
        void SetAvatarList(object avatarList);
    }
}
