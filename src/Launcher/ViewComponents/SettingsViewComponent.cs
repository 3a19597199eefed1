/*
 * Renders the settings view component. A type of "Total" renders the Total view with the bridge
 * install options; any other value, null included, renders All with the user settings. Both models
 * come from the shared helper.
 */
using Microsoft.AspNetCore.Mvc;

using Ocean.Launcher.Libraries.Helper;

namespace Launcher.ViewComponents
{
    /// <summary>
    /// 設定画面: All = 一般設定 (ユーザー設定), Total = 詳細設定 (ブリッジのインストール設定)
    /// </summary>
    public class SettingsViewComponent : ViewComponent
    {
        private IUserSettingDataHelper _userSettingDataHelper;

        public SettingsViewComponent(IUserSettingDataHelper usHelper)
        {
            _userSettingDataHelper = usHelper;
        }

        public IViewComponentResult Invoke(string type)
        {
            if (type == "Total")
            {
                return View("Total", _userSettingDataHelper.GetBsOptions());
            }
            return View("All", _userSettingDataHelper.GetUserSettings());
        }
    }
}
