/*
 * Returns the active message users, untyped, plus the unread system message count.
 */
namespace Ocean.Commons.Models.Protocols.Social
{
    public class ChatGetActiveMessageUsersResponseModel
    {
        public object message_friends { get; set; }
        public int system_unread_num { get; set; }
    }
}
