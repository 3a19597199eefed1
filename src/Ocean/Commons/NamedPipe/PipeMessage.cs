using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ocean.Commons.Defines;

namespace Ocean.Commons.NamedPipe
{
    /// <summary>
    /// One message on the bridge service's pipe: one JSON object a line (UTF-8, "\n").
    /// Request (one connection each): type = request model's type name, launcher_action, data = model JSON.
    /// Response: data = response model JSON, or error.
    /// Push (service -> launcher, on the connection that sent type Listen): action + message,
    /// or type UpdateLauncher + message = contents.
    /// </summary>
    public class PipeMessage
    {
        public const string Listen = "Listen";
        public const string UpdateLauncher = "UpdateLauncher";

        public string type { get; set; }
        public LauncherAction? launcher_action { get; set; }
        public string data { get; set; }
        public BsErrorCode? error { get; set; }
        public BsAction? action { get; set; }
        public string message { get; set; }

        /// <summary>null when the other side has closed the connection.</summary>
        public static async Task<PipeMessage> ReadAsync(StreamReader reader, CancellationToken token = default)
        {
            var line = await reader.ReadLineAsync(token);
            return line == null ? null : JsonConvert.DeserializeObject<PipeMessage>(line);
        }

        public void Write(Stream stream)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this) + "\n");
            lock (stream)
            {
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
            }
        }
    }
}
