/*
 * Exchange reply carrying the item id and a coin count.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class ExchangeShopItemResponseModel
    {
        public string item_id { get; set; }
        public int coin { get; set; }
    }
}
