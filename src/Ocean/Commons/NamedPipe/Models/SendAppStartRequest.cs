/*
 * Pipe request payload carrying an executable path and its argument string.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class SendAppStartRequest
    {
        public string exePath { get; set; }
        public string arguments { get; set; }
    }
}
