using Ocean.Commons.Defines;

namespace Ocean.Launcher.Models
{
    /// <summary>
    /// An account's launcher settings.
    /// </summary>
    public class UserSettingModel
    {
        public LanguageDefine Language { get; set; }
    }
}
