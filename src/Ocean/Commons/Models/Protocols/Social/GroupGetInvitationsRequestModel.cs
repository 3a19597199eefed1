/*
 * Requests an account's pending group invitations.
 */
namespace Ocean.Commons.Models.Protocols.Social
{
    public class GroupGetInvitationsRequestModel
    {
        public string acc_id { get; set; }
    }
}
