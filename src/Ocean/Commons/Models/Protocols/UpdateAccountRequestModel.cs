/*
 * Account update request with one account id and a list of changes. Each change names an
 * AccountUpdateType field and gives its new value as a string.
 */
using System.Collections.Generic;
using Ocean.Commons.Defines;

namespace Ocean.Commons.Models.Protocols
{
    public class UpdateAccountRequestModel
    {
        public string acc_id { get; set; }
        public List<UpdateAccountItem> update_list { get; set; }

        public class UpdateAccountItem
        {
            public AccountUpdateType update_type { get; set; }
            public string value { get; set; }
        }
    }
}
