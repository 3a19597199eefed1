/*
 * Lists the field kinds an UpdateAccountRequestModel item names in update_type.
 */
namespace Ocean.Commons.Defines
{
    public enum AccountUpdateType
    {
        name,
        avatar_id,
        comment,
        disclosure_scope,
        community_state_disclosure,
        mailauth
    }
}
