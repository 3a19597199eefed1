/*
 * Request payload carrying one DateTime, the time of the notice toast.
 */
using System;

namespace Ocean.Commons.NamedPipe.Models
{
    public class UpdateLastAllToastTimeRequestModel
    {
        public DateTime NoticeToastDateTime { get; set; }
    }
}
