/*
 * Empty request: its class name alone identifies what is asked for.
 */
namespace Ocean.Commons.NamedPipe.Models
{
    public class ServiceStateRequestModel
    {
    }
}
