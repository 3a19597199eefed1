/*
 * Defines the online status that AccountInfo.community_state_disclosure carries.
 */
namespace Ocean.Commons.Defines
{
    public enum CommunityState
    {
        Online,
        Offline
    }
}
