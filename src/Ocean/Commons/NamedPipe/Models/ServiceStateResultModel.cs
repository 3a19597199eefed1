/*
 * Result payload holding a single ServiceState value.
 */
using Ocean.Commons.Defines;

namespace Ocean.Commons.NamedPipe.Models
{
    public class ServiceStateResultModel
    {
        public ServiceState serviceState { get; set; }
    }
}
