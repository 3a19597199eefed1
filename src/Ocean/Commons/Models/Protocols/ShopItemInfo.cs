/*
 * Describes a shop item with flags for ownership and current use.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class ShopItemInfo
    {
        public string item_id { get; set; }
        public bool isOwn { get; set; }
        public bool isUse { get; set; }
    }
}
