/*
 * Data for one profile view: the account, its disclosure and community states, friendship,
 * achievements, and loosely typed lists and settings.
 */
using Ocean.Commons.Defines;
using Ocean.Commons.Models.Protocols;
using Ocean.Commons.Models.Protocols.Social;

namespace Ocean.Launcher.Models
{
    /// <summary>
    /// Profile as the launcher screen shows it.
    /// </summary>
    public class GetProfileModel
    {
        public BaseAccount account { get; set; }
        public CommunityState community_state_disclosure { get; set; }
        public bool isMyProfile { get; set; }
        /// <summary>
        /// Nullable, so a profile can carry no friend type at all.
        /// </summary>
        public Ocean.Commons.Defines.FriendType? friendType { get; set; }
        public CommunityState communityState { get; set; }
        /// <summary>
        /// Typed as object, like the other object fields here, so any value passes through without
        /// a fixed shape.
        /// </summary>
        public object account_content_list { get; set; }
        public object progress_message { get; set; }
        public AchievementInfo achievementInfo { get; set; }
        public object unique_config { get; set; }
    }
}
