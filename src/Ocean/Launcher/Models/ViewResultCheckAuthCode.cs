/*
 * Result of an auth code check: success, a message and whether input is disabled.
 */
namespace Ocean.Launcher.Models
{
    public class ViewResultCheckAuthCode
    {
        public bool isSuccess { get; set; }
        public string message { get; set; }
        public bool inputDisabled { get; set; }
    }
}
