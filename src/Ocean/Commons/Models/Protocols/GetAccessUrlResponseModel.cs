/*
 * Returns a login access URL, its token and a cache-clear date string.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class GetAccessUrlResponseModel
    {
        public string access_url { get; set; }
        public string access_token { get; set; }
        public string cache_clear_date { get; set; }
    }
}
