using System;
using System.Threading.Tasks;
using Ocean.Commons.Defines;

namespace Ocean.Launcher.Libraries.Helper
{
    /// <summary>
    /// Social data (friends, groups, messages) and its IPC to the windows.
    /// </summary>
    public interface ISocialDataHelper
    {
        void ClearSocialData();
        /// <summary>
        /// false during social maintenance.
        /// </summary>
        void SetEnableSocialIpc(bool enable);
        /// <summary>
        /// Called once signed in; onMaintenance gets the maintenance pushes.
        /// </summary>
        void LoginCompleted(Func<MaintenanceType, bool, Task> onMaintenance);
        /// <summary>
        /// Sends the unread badge.
        /// </summary>
        void SendIpcSocialBadge();
        void SetFriendList(FriendType type, object accounts);
        /// <summary>
        /// isInvitation true: the groups the account is invited to.
        /// </summary>
        void SetGroupList(object groups, bool isInvitation = false);
        void SetActiveMessageUserList(object messageFriends, int systemUnreadNum);
    }
}
