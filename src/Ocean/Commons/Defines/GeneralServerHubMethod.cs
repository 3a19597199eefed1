/*
 * Names the hub methods that are paired with HubType.general.
 */
namespace Ocean.Commons.Defines
{
    public enum GeneralServerHubMethod
    {
        SendLoginState,
        SendProfile,
        SendLoginStateSettings
    }
}
