/*
 * Requests the groups an account belongs to.
 */
namespace Ocean.Commons.Models.Protocols.Social
{
    public class GroupListRequestModel
    {
        public string acc_id { get; set; }
    }
}
