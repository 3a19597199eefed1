/*
 * Requests a content's access URL for an account, along with an auto-login flag.
 */
namespace Ocean.Commons.Models
{
    public class GetContentAccessUrlRequestModel
    {
        public string acc_id { get; set; }
        public string cuid { get; set; }
        public bool auto_login { get; set; }
    }
}
