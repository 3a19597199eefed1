/*
 * Requests account data for one account id.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class GetAccountRequestModel
    {
        public string acc_id { get; set; }
    }
}
