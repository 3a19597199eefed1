/*
 * Checks whether a newer launcher build is served. It fetches the version JSON, parses it into
 * AppVersionInfo and compares its version with the entry assembly's version. A non-success HTTP
 * status becomes an ApiException, while malformed JSON or version text surfaces as the library's
 * own exception.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ocean.Commons.Client;
using Ocean.Commons.Defines;
using Ocean.Commons.Models.Protocols;

namespace Ocean.Commons.Installer
{
    public class InstallManager
    {
        /// <summary>
        /// One client is shared across all instances, so repeated checks reuse connections.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Reads the served launcher version; when it is newer than the running one, returns its
        /// SHA-256 and download URL, else an empty URL (no update).
        /// </summary>
        public async Task<(string Sha256, string Url)> CheckUpdateAsync(string versionApiUrl, CancellationToken ct)
        {
            using (var response = await _httpClient.GetAsync(versionApiUrl, ct))
            {
                if (!response.IsSuccessStatusCode)
                {
                    // HTTP 503 maps to Maintenance, and every other failure maps to Error.
                    var errorCode = response.StatusCode == HttpStatusCode.ServiceUnavailable ? ErrorCode.Maintenance : ErrorCode.Error;
                    throw new ApiException(response.StatusCode, errorCode, null, null);
                }
                var info = JsonUtility.DeserializeFromJsonString<AppVersionInfo>(await response.Content.ReadAsStringAsync(ct));
                var current = Assembly.GetEntryAssembly().GetName().Version;
                if (Version.Parse(info.version) <= current)
                {
                    return (info.sha256, string.Empty);
                }
                return (info.sha256, info.url);
            }
        }
    }
}
