/*
 * Shop data for a screen: the shop's ShopInfo plus a key-to-text map named localize.
 */
using System.Collections.Generic;
using Ocean.Commons.Models.Protocols;

namespace Ocean.Launcher.Models
{
    public class ShopModel
    {
        public ShopInfo info { get; set; }
        public Dictionary<string, string> localize { get; set; }
    }
}
