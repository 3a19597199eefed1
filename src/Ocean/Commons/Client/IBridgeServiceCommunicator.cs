using System.Threading.Tasks;
using Ocean.Commons.NamedPipe.Models;

namespace Ocean.Commons.Client
{
    /// <summary>Client of the bridge service (named pipe); throws BsException.</summary>
    public interface IBridgeServiceCommunicator
    {
        Task<TResponse> SendLauncherAction<TRequest, TResponse>(TRequest request);

        LauncherActionResponseModel SendLauncherActionSync(LauncherActionBaseModel request);
    }
}
