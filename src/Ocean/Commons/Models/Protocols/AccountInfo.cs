/*
 * Account profile that adds online-status visibility and a profile disclosure scope to
 * BaseAccount. Both enums default to their first member.
 */
using Ocean.Commons.Defines;
using Ocean.Commons.Models.Protocols.Social;

namespace Ocean.Commons.Models.Protocols
{
    public class AccountInfo : BaseAccount
    {
        public CommunityState community_state_disclosure { get; set; }
        public DisclosureScope disclosure_scope { get; set; }
    }
}
