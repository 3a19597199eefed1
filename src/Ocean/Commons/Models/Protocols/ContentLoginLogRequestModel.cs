/*
 * Logs an account's login to a content.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class ContentLoginLogRequestModel
    {
        public string content_unique_id { get; set; }
        public string acc_id { get; set; }
    }
}
