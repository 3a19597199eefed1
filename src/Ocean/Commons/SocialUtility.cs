using Ocean.Commons.Defines;

namespace Ocean.Commons
{
    public static class SocialUtility
    {
        /// <summary>The community state others see: Offline when the disclosure setting is Offline, else the state.</summary>
        public static CommunityState GetDispCommunityState(CommunityState disclosure, CommunityState state)
        {
            return disclosure == CommunityState.Offline ? CommunityState.Offline : state;
        }
    }
}
