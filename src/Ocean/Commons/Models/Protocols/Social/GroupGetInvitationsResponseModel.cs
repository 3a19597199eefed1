/*
 * Returns the inviting groups, kept as untyped JSON.
 */
namespace Ocean.Commons.Models.Protocols.Social
{
    public class GroupGetInvitationsResponseModel
    {
        public object inviting_groups { get; set; }
    }
}
