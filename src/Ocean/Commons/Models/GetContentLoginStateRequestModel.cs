/*
 * Requests a content's login state, identified by an access token.
 */
namespace Ocean.Commons.Models
{
    public class GetContentLoginStateRequestModel
    {
        public string access_token { get; set; }
    }
}
