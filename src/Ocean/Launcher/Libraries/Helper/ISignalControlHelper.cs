using Ocean.Commons.Defines;

namespace Ocean.Launcher.Libraries.Helper
{
    /// <summary>
    /// SignalR hub connections.
    /// </summary>
    public interface ISignalControlHelper
    {
        void DisconnectAll();
        /// <summary>
        /// Clears every callback registered on the hub.
        /// </summary>
        void ClearCallbackEvent(HubType hubType);
        void Send(HubType hubType, GeneralServerHubMethod method, string accId, string value);
    }
}
