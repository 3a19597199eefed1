/*
 * Pipe request payload reporting a failed content operation: the content's cuid, the data that was
 * sent, whether a shortcut started it, and the error code.
 */
using Ocean.Commons.Defines;

namespace Ocean.Commons.NamedPipe.Models
{
    public class ContentsOperationErrorRequestModel
    {
        public string cuid { get; set; }
        public string sendData { get; set; }
        public bool isFromShortcut { get; set; }
        public ContentsOperationErrorCode errorCode { get; set; }
    }
}
