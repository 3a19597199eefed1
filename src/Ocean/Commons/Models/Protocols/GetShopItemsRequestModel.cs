/*
 * Requests the shop items for an account in a given language.
 */
using Ocean.Commons.Defines;

namespace Ocean.Commons.Models.Protocols
{
    public class GetShopItemsRequestModel
    {
        public string acc_id { get; set; }
        public LanguageDefine language_type { get; set; }
    }
}
