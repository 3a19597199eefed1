using System.Threading.Tasks;

namespace Ocean.Commons.Client
{
    /// <summary>HTTP client of the API server; throws ApiException for API errors.</summary>
    public interface IProtocolRequester
    {
        Task<TResponse> Request<TRequest, TResponse>(string apiUrl, TRequest request);
    }
}
