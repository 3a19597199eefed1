/*
 * Requests the exchange of one shop item for an account.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class ExchangeShopItemRequestModel
    {
        public string acc_id { get; set; }
        public string item_id { get; set; }
    }
}
