/*
 * Requests an auth code for an account and a content.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class ContentOceanAuthcodeRequestModel
    {
        public string acc_id { get; set; }
        public string content_unique_id { get; set; }
    }
}
