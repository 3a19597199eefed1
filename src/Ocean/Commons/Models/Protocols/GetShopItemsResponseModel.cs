/*
 * Shop items reply that wraps a single ShopInfo.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class GetShopItemsResponseModel
    {
        public ShopInfo shopInfo { get; set; }
    }
}
