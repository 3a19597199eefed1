/*
 * Exposes one language lookup whose flag chooses whether a default is allowed without a signed-in
 * account.
 */
using Ocean.Commons.Defines;

namespace Ocean.Launcher.Libraries.Helper
{
    public interface IUserSettingFileHelper
    {
        LanguageDefine? GetLanguage(bool flag);
    }
}
