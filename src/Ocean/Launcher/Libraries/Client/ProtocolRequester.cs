/*
 * Posts a request object as JSON to an API path under the configured base URL and deserializes the
 * JSON reply into TResponse. A non-success status is turned into an ApiException that carries the
 * status code, a parsed error code and any maintenance or app-version info from the body.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Ocean.Commons;
using Ocean.Commons.Client;
using Ocean.Commons.Defines;
using Ocean.Commons.Models.Protocols;

namespace Ocean.Launcher.Libraries.Client
{
    /// <summary>
    /// APIサーバーへのリクエスト(JSONをPOSTし、JSONで受け取る)
    /// </summary>
    public class ProtocolRequester : IProtocolRequester
    {
        /// <summary>
        /// One static HttpClient is shared by every instance and every request.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        public async Task<TResponse> Request<TRequest, TResponse>(string apiUrl, TRequest request)
        {
            // Trimming both sides joins the parts with exactly one slash. For example, a base
            // ending in "v1/" and an apiUrl of "/login" give "v1/login".
            var url = AppSettings.Values[AppSettings.ConnectionStringsProtocol].TrimEnd('/') + "/" + apiUrl.TrimStart('/');
            using (var content = new StringContent(JsonUtility.ToJson(request), Encoding.UTF8, "application/json"))
            using (var response = await _httpClient.PostAsync(url, content))
            {
                var body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    // エラー {"error_code": ErrorCode名, "maintenance_info": {...}, "app_version_info": {...}}（全て省略可）
                    var error = JsonUtility.ToObj<ErrorResponse>(body);
                    // If the body has no error_code, cannot be parsed or names no member, the code
                    // falls back to Error. IsDefined is needed because TryParse also accepts
                    // numeric strings, such as "999", that match no member.
                    if (!Enum.TryParse(error?.error_code, out ErrorCode errorCode) || !Enum.IsDefined(errorCode))
                    {
                        errorCode = ErrorCode.Error;
                    }
                    throw new ApiException(response.StatusCode, errorCode, error?.maintenance_info, error?.app_version_info);
                }
                return JsonUtility.DeserializeFromJsonString<TResponse>(body);
            }
        }

        private class ErrorResponse
        {
            public string error_code { get; set; }
            public MaintenanceInfo maintenance_info { get; set; }
            public AppVersionInfo app_version_info { get; set; }
        }
    }
}
