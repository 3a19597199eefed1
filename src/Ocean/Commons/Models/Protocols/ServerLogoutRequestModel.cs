/*
 * Logs an account out on the server.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class ServerLogoutRequestModel
    {
        public string acc_id { get; set; }
    }
}
