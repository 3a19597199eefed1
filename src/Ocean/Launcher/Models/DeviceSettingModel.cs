using System;
using System.Collections.Generic;

namespace Ocean.Launcher.Models
{
    /// <summary>
    /// What the launcher keeps for this PC (file device.json next to the accounts' files).
    /// </summary>
    public class DeviceSettingModel
    {
        public string device_id { get; set; }
        /// <summary>
        /// The account signed in last: its language and auto-login apply before sign-in.
        /// </summary>
        public string last_acc_id { get; set; }
        /// <summary>
        /// Per Windows user: when the cache clear date was last checked.
        /// </summary>
        public Dictionary<string, DateTime> cache_clear_date { get; set; } = new Dictionary<string, DateTime>();
    }
}
