/*
 * Keeps the launcher's device-wide and per-account settings as JSON files in one application-data
 * folder, along with in-memory data for the signed-in session. The constructor loads device.json
 * and, through its last_acc_id, the last account's file, so settings are available before sign-in.
 * Only after LoadSettingFileByAccId or CreateUserSettings binds an account are changes written
 * back. File writes go through Write, which throws, or Save, which logs the error and carries on.
 * ClearAccountData clears the session fields when the account goes away.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ocean.Commons;
using Ocean.Commons.Defines;
using Ocean.Commons.Models.Protocols;
using Ocean.Commons.NamedPipe.Models;
using Ocean.Launcher.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Ocean.Launcher.Libraries.Helper
{
    /// <summary>
    /// ユーザー設定(アカウント毎のファイル・端末のファイル)とセッション中のアカウントデータ
    /// </summary>
    public class UserSettingDataHelper : IUserSettingDataHelper, IUserSettingFileHelper, Ocean.Commons.Client.ILoginUserDataHelper
    {
        private readonly ILogger<UserSettingDataHelper> _logger;
        /// <summary>
        /// Guards file writes and changes to the device settings and the settings model. Monitor
        /// locks are re-entrant, so GetDeviceId can call Write while it already holds the lock.
        /// </summary>
        private readonly object _lock = new object();
        // %APPDATA%/Ocean/Launcher (Linux: $XDG_CONFIG_HOME/Ocean/Launcher)
        private readonly string _dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Ocean", "Launcher");
        /// <summary>
        /// Loaded once, in the constructor. It holds last_acc_id, device_id and the
        /// cache_clear_date map keyed by user name, and is rewritten whole to device.json.
        /// </summary>
        private readonly DeviceSettingModel _device;

        // ファイルに保存する設定(サインイン前は最後のアカウントの設定)
        private UserSettingModel _settings;
        /// <summary>
        /// Null means no account is bound. While it is null, SaveUser and WriteData write nothing,
        /// so settings loaded for the last account stay read-only.
        /// </summary>
        private string _accId;
        private string _pendingAccId;
        private LauncherLoginProgress _loginProgress;

        // セッション中のデータ
        private List<ContentInfo> _contents = new List<ContentInfo>();
        private LauncherReleaseNotes _releaseNotes;
        private ContentTabResponseModel _contentTab;
        private List<InstallationInfo> _bsOptions;
        /// <summary>
        /// These session maps are keyed by cuid. They are ConcurrentDictionaries, so they can be
        /// written without taking _lock.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _uniqueConfigs = new ConcurrentDictionary<string, object>();
        private readonly ConcurrentDictionary<string, bool> _maintenance = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, string> _loginCodes = new ConcurrentDictionary<string, string>();
        private ShopInfo _shopInfo;
        private object _avatarList;
        private AccountInfo _account;
        private string _launcherId;
        private CommunityState _communityState;
        private bool _accountDataComplete;
        private AchievementInfo _achievementInfo;
        private object _accountContentList;
        private object _progressMessage;
        private object _accountUniqueConfig;
        private bool _oceanMailAuth;
        private bool _accountMailAuth;
        private bool _requiredChatTermsAgree;

        /// <summary>
        /// A missing device file or user file yields a default model. _accId stays null here, so
        /// the settings loaded from the last account's file are not saved back until an account is
        /// bound.
        /// </summary>
        public UserSettingDataHelper(ILogger<UserSettingDataHelper> logger)
        {
            _logger = logger;
            _device = Read<DeviceSettingModel>(DevicePath()) ?? new DeviceSettingModel();
            _settings = (_device.last_acc_id != null ? Read<UserSettingModel>(UserPath(_device.last_acc_id)) : null) ?? new UserSettingModel();
        }

        #region ファイル

        private string DevicePath() => Path.Combine(_dir, "device.json");
        /// <summary>
        /// Each account's settings live in a file named after its account id, for example
        /// "&lt;acc_id&gt;.json".
        /// </summary>
        private string UserPath(string accId) => Path.Combine(_dir, accId + ".json");

        /// <summary>
        /// Returns null only when the file does not exist. Read errors from an existing file
        /// propagate to the caller.
        /// </summary>
        private static T Read<T>(string path) where T : class
        {
            return File.Exists(path) ? JsonUtility.ToObj<T>(File.ReadAllText(path)) : null;
        }

        /// <summary>
        /// Creates the folder before each write, so the first save works on a fresh machine.
        /// Exceptions reach the caller.
        /// </summary>
        private void Write(string path, object data)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(_dir);
                File.WriteAllText(path, JsonConvert.SerializeObject(data, Formatting.Indented));
            }
        }

        // 呼び出し元に例外を返さない保存
        private void Save(string path, object data)
        {
            try
            {
                Write(path, data);
            }
            catch (Exception e)
            {
                _logger.LogError("[UserSetting Error] write " + path + " : " + e.Message);
            }
        }

        /// <summary>
        /// Unlike SaveUser, this uses Write, so an I/O failure throws to the caller. It does
        /// nothing when no account is bound.
        /// </summary>
        public void WriteData()
        {
            if (_accId != null)
            {
                Write(UserPath(_accId), _settings);
            }
        }

        /// <summary>
        /// _accId is set before the read. On false, the account is still bound but _settings keeps
        /// whatever was loaded before, and last_acc_id is updated only on success.
        /// </summary>
        public bool LoadSettingFileByAccId(string accId)
        {
            _accId = accId;
            var settings = Read<UserSettingModel>(UserPath(accId));
            if (settings == null)
            {
                return false;
            }
            _settings = settings;
            SetLastAccId(accId);
            return true;
        }

        /// <summary>
        /// If WriteData throws, SetLastAccId is not reached, so device.json keeps pointing at the
        /// previous account.
        /// </summary>
        public void CreateUserSettings(string accId, UserSettingModel settings)
        {
            _accId = accId;
            _settings = settings;
            WriteData();
            SetLastAccId(accId);
        }

        private void SetLastAccId(string accId)
        {
            // device.json is rewritten only when the account changes, not on every sign-in by the
            // same account.
            if (_device.last_acc_id != accId)
            {
                _device.last_acc_id = accId;
                Save(DevicePath(), _device);
            }
        }

        /// <summary>
        /// The id is generated on first use and then persisted. If that write throws, the id stays
        /// in memory, so later calls return the same id without writing it again.
        /// </summary>
        public string GetDeviceId()
        {
            lock (_lock)
            {
                if (string.IsNullOrWhiteSpace(_device.device_id))
                {
                    _device.device_id = Guid.NewGuid().ToString();
                    Write(DevicePath(), _device);
                }
                return _device.device_id;
            }
        }

        // 前回確認した日時を返し、今回の日時を記録する(サーバーのクリア日がそれより新しければキャッシュクリア)
        public DateTime? GetCacheClearDate(string windowsUserName)
        {
            lock (_lock)
            {
                // The first call for a user name returns null. If the stored time is T1 and the
                // call comes at T2, T1 is returned and T2 is stored.
                DateTime? before = _device.cache_clear_date.TryGetValue(windowsUserName, out var date) ? date : null;
                // DateTime.Now stores local time.
                _device.cache_clear_date[windowsUserName] = DateTime.Now;
                Save(DevicePath(), _device);
                return before;
            }
        }

        #endregion

        #region 設定

        /// <summary>
        /// Returns the live model rather than a copy. Changes made through it are written only by
        /// the next SaveUser or WriteData.
        /// </summary>
        public UserSettingModel GetUserSettings() => _settings;

        // true: 未設定ならデフォルト言語 / false: サインインしたアカウントの設定のみ(なければnull)
        public LanguageDefine? GetLanguage(bool flag)
        {
            if (!flag && _accId == null)
            {
                return null;
            }
            // With flag true and no account bound, this returns the language from the last
            // account's settings or from a new default model.
            return _settings.Language;
        }

        public CultureInfo GetCultureInfo()
        {
            // Only en maps to en-US; any other value, null included, gives ja-JP.
            return CultureInfo.GetCultureInfo(GetLanguage(true) == LanguageDefine.en ? "en-US" : "ja-JP");
        }

        public bool GetSettingsAutoLogin() => _settings.auto_login;
        public UserSettingNotification GetNotificationSettings() => _settings.notification;
        public List<UserSettingTheme> GetSettingsTheme() => _settings.themes;
        public bool IsFirstStart() => _settings.first_start;
        public string GetDefaultContent() => _settings.default_content;

        public void SetFirstStart(bool firstStart)
        {
            _settings.first_start = firstStart;
            SaveUser();
        }

        public void SetDefaultContent(string cuid)
        {
            _settings.default_content = cuid;
            SaveUser();
        }

        public void SetSetNoticeToastDateTime(DateTime noticeToastDateTime)
        {
            _settings.notice_toast_date = noticeToastDateTime;
            SaveUser();
        }

        /// <summary>
        /// Errors are logged rather than thrown, so the setters above never fail because of disk
        /// problems.
        /// </summary>
        private void SaveUser()
        {
            if (_accId != null)
            {
                Save(UserPath(_accId), _settings);
            }
        }

        // ランチャーが保持する設定(target_name = 設定ファイルの項目名)。それ以外はBridgeサービスの設定
        public bool SetUserSettingItem(UpdateSettingItem item)
        {
            // Changes here stay in memory and nothing is written to disk, so persisting them is
            // left to the caller.
            lock (_lock)
            {
                switch (item.target_name)
                {
                    case "language":
                        // Parsing ignores case, so "EN" gives en. An unknown name throws
                        // ArgumentException, and bool.Parse below throws FormatException for
                        // values such as "1".
                        _settings.Language = Enum.Parse<LanguageDefine>(item.target_value, true);
                        return true;
                    case "auto_login":
                        _settings.auto_login = bool.Parse(item.target_value);
                        return true;
                    case "app_quit_dialog_display":
                        _settings.notification.app_quit_dialog_display = bool.Parse(item.target_value);
                        return true;
                    case "themes":
                        // target_value: {BackgroundUrl, FontColor, BackgroundColor} of the content cuid
                        var theme = JsonUtility.ToObj<UserSettingTheme>(item.target_value);
                        // The old theme for this cuid is removed before the new one is added, so
                        // each content keeps a single theme. A target_value of JSON null clears
                        // it.
                        _settings.themes.RemoveAll(t => t.cuid == item.cuid);
                        if (theme != null)
                        {
                            theme.cuid = item.cuid;
                            _settings.themes.Add(theme);
                        }
                        return true;
                    case "terms_agree":
                        // Removing the cuid first keeps it from being added twice. A value of
                        // "false" leaves it removed.
                        _settings.terms_agree.Remove(item.cuid);
                        if (bool.Parse(item.target_value))
                        {
                            _settings.terms_agree.Add(item.cuid);
                        }
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool CheckNeedContentTermsAgree(string cuid)
        {
            var info = GetContentInfo(cuid);
            // Agreement is needed only when the content is known, has a terms_url, and its cuid is
            // not in terms_agree yet.
            return info != null && !string.IsNullOrEmpty(info.terms_url) && !_settings.terms_agree.Contains(cuid);
        }

        public bool CheckNeedShowReleseNotes()
        {
            var date = _releaseNotes?.release_date;
            if (string.IsNullOrWhiteSpace(date))
            {
                return false;
            }
            // With no release notes or no date there is nothing to show. With no stored date the
            // notes are always shown. Otherwise they are shown only when the server's date is
            // later than the stored one.
            return _settings.release_notes_date == null || TimeUtility.ParseDate(date, false) > TimeUtility.ParseDate(_settings.release_notes_date, false);
        }

        public void SetReleseNotesDate()
        {
            // With no release notes loaded this stores null, so the next notes that arrive will be
            // shown.
            _settings.release_notes_date = _releaseNotes?.release_date;
            SaveUser();
        }

        public string GetContentGroupKey() => null;
        public bool RequestRereleasenotes() => true;

        #endregion

        #region サインイン

        public string GetAccId() => _accId;
        public void SetPendingAuthenticationAccId(string accId) => _pendingAccId = accId;
        public string GetPendingAuthenticationAccId() => _pendingAccId;
        public void SetLoginProggress(LauncherLoginProgress progress) => _loginProgress = progress;

        // アカウント情報・キャッシュ期限データ消去(設定はサインイン画面の言語・自動ログインのため残す)
        public void ClearAccountData()
        {
            // _pendingAccId and _loginProgress are not reset here.
            _accId = null;
            _contents = new List<ContentInfo>();
            _releaseNotes = null;
            _contentTab = null;
            _bsOptions = null;
            _uniqueConfigs.Clear();
            _maintenance.Clear();
            _loginCodes.Clear();
            _shopInfo = null;
            _avatarList = null;
            _account = null;
            _launcherId = null;
            _communityState = default;
            _accountDataComplete = false;
            _achievementInfo = null;
            _accountContentList = null;
            _progressMessage = null;
            _accountUniqueConfig = null;
            _oceanMailAuth = false;
            _accountMailAuth = false;
            _requiredChatTermsAgree = false;
        }

        #endregion

        #region コンテンツ

        public void SetContentList(List<Ocean.Commons.Models.Protocols.ContentInfo> contents, LauncherReleaseNotes releaseNotes)
        {
            // Each entry is copied through a JSON round-trip into the launcher's own ContentInfo
            // type. Later edits such as install_dir_name or login_type therefore do not touch the
            // caller's list.
            _contents = contents.Select(c => JsonUtility.ToObj<ContentInfo>(JsonUtility.ToJson(c))).ToList();
            _releaseNotes = releaseNotes;
        }

        /// <summary>
        /// Returns the first match, or null for an unknown cuid.
        /// </summary>
        public ContentInfo GetContentInfo(string cuid) => _contents.FirstOrDefault(c => c.cuid == cuid);
        public LauncherReleaseNotes GetLauncherReleaseNotes() => _releaseNotes;

        // タブ情報にはcuidがないので、続くSetContentUniqueConfigList(cuid)でコンテンツに反映する
        public void SetContentAddData(ContentTabResponseModel contentTab) => _contentTab = contentTab;

        /// <summary>
        /// The pending tab is used once and cleared even when the content is unknown, so it applies
        /// to at most the cuid passed in the next call. Only a non-default login_type and a
        /// non-empty font_color override the content's values.
        /// </summary>
        public void SetContentUniqueConfigList(string cuid, object uniqueConfigs)
        {
            _uniqueConfigs[cuid] = uniqueConfigs;
            var tab = _contentTab;
            _contentTab = null;
            var info = GetContentInfo(cuid);
            if (tab == null || info == null)
            {
                return;
            }
            if (tab.login_type != default(LoginType))
            {
                info.login_type = tab.login_type;
            }
            if (!string.IsNullOrEmpty(tab.font_color))
            {
                info.font_color = tab.font_color;
            }
        }

        // 起動パラメータ = コンテンツ固有設定(タブ情報のunique_configs)
        public string GetContentStartParams(string cuid)
        {
            // A missing or null entry gives null. A string is returned as it is, and any other
            // object is serialized to JSON.
            if (!_uniqueConfigs.TryGetValue(cuid, out var configs) || configs == null)
            {
                return null;
            }
            return configs as string ?? JsonUtility.ToJson(configs);
        }

        public void SetContentMaintenance(string cuid, bool isMaintenance) => _maintenance[cuid] = isMaintenance;
        public string GetContentLoginCode(string cuid) => _loginCodes.TryGetValue(cuid, out var code) ? code : null;
        public void SetContentLoginCode(string cuid, string code) => _loginCodes[cuid] = code;

        /// <summary>
        /// Does nothing for a cuid that is not in the content list.
        /// </summary>
        public void SetInstallDirectory(string cuid, string installDirName)
        {
            var info = GetContentInfo(cuid);
            if (info != null)
            {
                info.install_dir_name = installDirName;
            }
        }

        public void SetBsOptions(List<InstallationInfo> options) => _bsOptions = options;
        public List<InstallationInfo> GetBsOptions() => _bsOptions;

        /// <summary>
        /// Returns null when the options have not been set or no entry has this cuid.
        /// </summary>
        public InstallationInfo GetContentOptionSetting(string cuid) => _bsOptions?.FirstOrDefault(o => o.cuid == cuid);

        public string GetContentInstallLocation(string cuid) => GetContentOptionSetting(cuid)?.install_location;

        #endregion

        #region ショップ

        public ShopInfo GetShopInfo() => _shopInfo;
        public void SetShopInfo(ShopInfo shopInfo) => _shopInfo = shopInfo;
        public void SetAvatarList(object avatarList) => _avatarList = avatarList;

        // 使用/解除し、アバター一覧でitem_idが一致するもののavatar_assetを返す。IPCで送るのでnullは返さない
        public string UseShopItem(string itemId, bool use)
        {
            // isUse is changed on the shop item when it exists, whether or not a matching avatar
            // is found below.
            var item = _shopInfo?.items?.FirstOrDefault(i => i.item_id == itemId);
            if (item != null)
            {
                item.isUse = use;
            }
            // The stored avatar list is converted to a JToken on every call. Anything that is not
            // a JSON array gives no match and therefore "".
            var avatars = _avatarList == null ? null : JToken.FromObject(_avatarList) as JArray;
            // Non-object entries are skipped; the first object whose item_id equals itemId is
            // used.
            var avatar = avatars?.FirstOrDefault(a => a.Type == JTokenType.Object && (string)a["item_id"] == itemId);
            return (string)avatar?["avatar_asset"] ?? "";
        }

        public void ExchangeShopItem(string itemId)
        {
            // An unknown item id is ignored without error.
            var item = _shopInfo?.items?.FirstOrDefault(i => i.item_id == itemId);
            if (item != null)
            {
                item.isOwn = true;
            }
        }

        #endregion

        #region アカウント

        public void SetAccountDataComplete(bool complete) => _accountDataComplete = complete;
        public AchievementInfo GetAchievementInfo() => _achievementInfo;
        public void SetAchievementInfo(AchievementInfo info) => _achievementInfo = info;

        public void SetAccountData(AccountInfo account, string launcherId)
        {
            _account = account;
            _launcherId = launcherId;
        }

        public AccountInfo GetAccountData() => _account;
        public void SetcommunityState(CommunityState state) => _communityState = state;
        public CommunityState GetCommunityState() => _communityState;
        public void SetAccountContentList(object accountContentList) => _accountContentList = accountContentList;
        public void SetProgressMessageInfo(object progressMessage) => _progressMessage = progressMessage;
        public void SetAccountContentUniqueConfigList(object uniqueConfig) => _accountUniqueConfig = uniqueConfig;
        public object GetAccountContentUniqueConfigList() => _accountUniqueConfig;

        public void SetMailAuth(bool oceanMailAuth, bool accountMailAuth)
        {
            _oceanMailAuth = oceanMailAuth;
            _accountMailAuth = accountMailAuth;
        }

        public bool IsAccountMailAuth() => _accountMailAuth;

        // 表示用一覧(accId = null: サインイン中のアカウント)
        public object GetAccountContentDispList(string accId, bool flag) => _accountContentList;
        public object GetProgressMessageInfoDisp(string accId, bool flag) => _progressMessage;

        public bool GetRequiredChatTermsAgree() => _requiredChatTermsAgree;
        public void SetRequiredChatTermsAgree(bool required) => _requiredChatTermsAgree = required;

        #endregion
    }
}
