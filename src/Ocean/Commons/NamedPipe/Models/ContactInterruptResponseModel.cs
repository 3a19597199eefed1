/*
 * Reply stating whether interrupt info exists.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class ContactInterruptResponseModel
    {
        public bool isInterruptInfo { get; set; }
    }
}
