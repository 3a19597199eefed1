using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Ocean.Commons.Defines;

namespace Ocean.Launcher.Models
{
    /// <summary>
    /// An account's launcher settings (file &lt;acc_id&gt;.json). A field's name is the target_name
    /// that bs_change_setting uses to change it.
    /// </summary>
    public class UserSettingModel
    {
        [JsonProperty("language"), JsonConverter(typeof(StringEnumConverter))]
        public LanguageDefine Language { get; set; }
        public bool auto_login { get; set; }
        public bool first_start { get; set; } = true;
        /// <summary>
        /// The content started last.
        /// </summary>
        public string default_content { get; set; }
        public string release_notes_date { get; set; }
        public List<UserSettingTheme> themes { get; set; } = new List<UserSettingTheme>();
        public UserSettingNotification notification { get; set; } = new UserSettingNotification();
        public DateTime? notice_toast_date { get; set; }
        /// <summary>
        /// cuids whose terms the account has agreed to.
        /// </summary>
        public List<string> terms_agree { get; set; } = new List<string>();
    }
}
