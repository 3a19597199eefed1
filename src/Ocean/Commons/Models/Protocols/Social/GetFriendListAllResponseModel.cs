/*
 * Returns all friend lists in one reply as untyped JSON, plus a chat maintenance flag.
 */
namespace Ocean.Commons.Models.Protocols.Social
{
    public class GetFriendListAllResponseModel
    {
        public bool is_chat_maintenance { get; set; }
        public object friend_accounts { get; set; }
        public object pending_accounts { get; set; }
        public object requesting_accounts { get; set; }
    }
}
