/*
 * Error report with a stack trace, a message, the reporting system type and the account id.
 */
using Ocean.Commons.Defines;

namespace Ocean.Commons.Models.Protocols
{
    public class SetStackTraceRequestModel
    {
        public string stack_trace { get; set; }
        public string message { get; set; }
        public SystemType system_type { get; set; }
        public string acc_id { get; set; }
    }
}
