/*
 * Caches social data for the session (friend lists by type, groups, invitation groups, message
 * partners and a system unread count) and pushes the unread count to the main window over Electron
 * IPC. The setters only store what they are given. SendIpcSocialBadge reads the stored count, so
 * it sends whatever the last SetActiveMessageUserList call left, or 0 after ClearSocialData.
 * LoginCompleted hands the maintenance callback to the SignalR helper to start receiving
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElectronNET.API;
using Ocean.Commons.Defines;
using Ocean.Launcher.Models;

namespace Ocean.Launcher.Libraries.Helper
{
    public class SocialDataHelper : ISocialDataHelper
    {
        /// <summary>
        /// 未読件数をメインウィンドウに送るチャンネル
        /// </summary>
        public const string SocialBadgeChannel = "update_social_badge";

        private readonly IWindowControlHelper _windowControlHelper;
        private readonly SignalControlHelper _signalControlHelper;
        /// <summary>
        /// Starts out true, so badges are sent until SetEnableSocialIpc(false) is called.
        /// </summary>
        private bool _enableSocialIpc = true;
        private readonly Dictionary<FriendType, object> _friendList = new Dictionary<FriendType, object>();
        private object _groupList;
        private object _invitationGroupList;
        private object _messageFriends;
        private int _systemUnreadNum;

        public SocialDataHelper(IWindowControlHelper windowControlHelper, ISignalControlHelper signalControlHelper)
        {
            _windowControlHelper = windowControlHelper;
            _signalControlHelper = (SignalControlHelper)signalControlHelper;
        }

        /// <summary>
        /// Resetting the unread count to 0 means the next badge sent after a clear shows no unread
        /// items.
        /// </summary>
        public void ClearSocialData()
        {
            _friendList.Clear();
            _groupList = null;
            _invitationGroupList = null;
            _messageFriends = null;
            _systemUnreadNum = 0;
        }

        public void SetEnableSocialIpc(bool enable)
        {
            _enableSocialIpc = enable;
        }

        public void LoginCompleted(Func<MaintenanceType, bool, Task> onMaintenance)
        {
            // ハブに接続してメンテナンス通知を受け取る
            _signalControlHelper.Connect(onMaintenance);
        }

        public void SendIpcSocialBadge()
        {
            // While IPC is disabled nothing is sent, but the setters keep storing values, so the
            // latest count goes out once IPC is enabled again.
            if (!_enableSocialIpc)
            {
                return;
            }
            // If there is no main window the badge is dropped; it is not kept for later.
            var window = _windowControlHelper.GetWindow(WindowType.Main);
            if (window != null)
            {
                Electron.IpcMain.Send(window, SocialBadgeChannel, _systemUnreadNum);
            }
        }

        public void SetFriendList(FriendType type, object accounts)
        {
            // Replaces any list already stored for this friend type.
            _friendList[type] = accounts;
        }

        /// <summary>
        /// The flag picks which of the two slots receives the list; the other slot is left
        /// unchanged.
        /// </summary>
        public void SetGroupList(object groups, bool isInvitation = false)
        {
            if (isInvitation)
            {
                _invitationGroupList = groups;
            }
            else
            {
                _groupList = groups;
            }
        }

        public void SetActiveMessageUserList(object messageFriends, int systemUnreadNum)
        {
            _messageFriends = messageFriends;
            _systemUnreadNum = systemUnreadNum;
        }
    }
}
