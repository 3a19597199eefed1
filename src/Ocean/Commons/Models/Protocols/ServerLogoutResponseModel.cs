/*
 * Logout reply that holds an access URL.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class ServerLogoutResponseModel
    {
        public string access_url { get; set; }
    }
}
