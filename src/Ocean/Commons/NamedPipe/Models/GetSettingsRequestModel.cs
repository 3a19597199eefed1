/*
 * Pipe request payload that carries only an account id, acc_id.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class GetSettingsRequestModel
    {
        public string acc_id { get; set; }
    }
}
