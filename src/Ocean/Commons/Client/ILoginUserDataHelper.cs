/*
 * Exposes the logged-in account id, which is served by the UserSettingDataHelper singleton.
 */
namespace Ocean.Commons.Client
{
    public interface ILoginUserDataHelper
    {
        string GetAccId();
    }
}
