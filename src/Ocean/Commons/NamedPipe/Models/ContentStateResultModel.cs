/*
 * Content state reply with the ContentState, a caption, and waiting and canceling flags. An unset
 * state reads as None.
 */
using Ocean.Commons.Defines;

namespace Ocean.Commons.NamedPipe.Models
{
    public class ContentStateResultModel
    {
        public string cuid { get; set; }
        public ContentState content_state { get; set; }
        public string caption { get; set; }
        public bool is_waiting { get; set; }
        public bool is_canceling { get; set; }
    }
}
