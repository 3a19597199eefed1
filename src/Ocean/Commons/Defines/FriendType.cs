/*
 * Friend-list groupings that parallel the three account lists of GetFriendListAllResponseModel.
 */
namespace Ocean.Commons.Defines
{
    public enum FriendType
    {
        Friend,
        Pending,
        Requests
    }
}
