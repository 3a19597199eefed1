/*
 * Represents the shop contents as a list of items.
 */
using System.Collections.Generic;

namespace Ocean.Commons.Models.Protocols
{
    public class ShopInfo
    {
        public List<ShopItemInfo> items { get; set; }
    }
}
