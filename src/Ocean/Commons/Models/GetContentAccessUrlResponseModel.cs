/*
 * Returns a content's access URL and token, plus whether the content is in maintenance.
 */
namespace Ocean.Commons.Models
{
    public class GetContentAccessUrlResponseModel
    {
        public string access_url { get; set; }
        public string access_token { get; set; }
        public bool is_maintenance { get; set; }
    }
}
