using Ocean.Commons.Defines;

namespace Ocean.Commons.Models.Protocols
{
    public class AccountInfo
    {
        public string acc_id { get; set; }
        public string name { get; set; }
        public string source_url { get; set; }
        public string avatar_id { get; set; }
        public string friend_code { get; set; }
        public string comment { get; set; }
        public CommunityState community_state_disclosure { get; set; }
        public DisclosureScope disclosure_scope { get; set; }
    }
}
