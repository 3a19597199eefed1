/*
 * Requests the complete friend lists for an account.
 */
namespace Ocean.Commons.Models.Protocols.Social
{
    public class GetFriendListAllRequestModel
    {
        public string acc_id { get; set; }
    }
}
