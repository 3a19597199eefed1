/*
 * Polls the login state using an access token.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class GetLoginStateRequestModel
    {
        public string access_token { get; set; }
    }
}
