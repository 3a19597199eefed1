/*
 * Request carrying an account id and the list of setting changes to apply.
 */
using System.Collections.Generic;

namespace Ocean.Commons.NamedPipe.Models
{
    public class UpdateSettingRequestModel
    {
        public string acc_id { get; set; }
        public List<UpdateSettingItem> update_list { get; set; }
    }
}
