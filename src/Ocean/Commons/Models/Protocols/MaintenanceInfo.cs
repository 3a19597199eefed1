/*
 * Holds the maintenance notice title and message that ApiException carries.
 */
namespace Ocean.Commons.Models.Protocols
{
    public class MaintenanceInfo
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
