/*
 * Requests the users with active chat messages for an account.
 */
namespace Ocean.Commons.Models.Protocols.Social
{
    public class ChatGetActiveMessageUsersRequestModel
    {
        public string acc_id { get; set; }
    }
}
