/*
 * Starts the stub API server and a Node host process, which starts the launcher, each with a
 * private temp folder, free loopback ports and a shared environment. StartAsync picks the ports,
 * fills _env, starts the API and waits for it to answer. It then starts the host and returns once
 * a Login page appears. Tests act and observe over HTTP: they poll the host's /events and /windows
 * lists through Until, and post IPC, navigation, close and dialog actions as JSON. DisposeAsync
 * kills both process trees, stops the bridge through the sc script and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// The launcher as stubs/start runs it: the API and bridge stand-ins and the Electron host
    /// stand-in (which starts the launcher), on free ports, with their own settings folder. A job is
    /// driven as a person would, through the host's control port.
    /// </summary>
    public sealed class LauncherApp : IAsyncDisposable
    {
        /// <summary>
        /// Resolved once per test process by walking up from the test binaries to the folder that
        /// holds Launcher.slnx; every stub path and every child's working directory hang off it.
        /// </summary>
        public static readonly string Root = FindRoot();
        public readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        /// <summary>
        /// Unique per instance: lt- plus 12 hex characters of a new GUID. Config and HOME point
        /// inside it, so settings files never mix between runs.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "lt-" + Guid.NewGuid().ToString("N").Substring(0, 12));
        public string ControlUrl, ApiUrl, BridgeUrl;
        /// <summary>
        /// Collects stdout and stderr of every child started by Run; the handlers fire on other
        /// threads, so all access goes through lock (Log).
        /// </summary>
        public readonly StringBuilder Log = new StringBuilder();
        private Process _host, _api;
        /// <summary>
        /// Copied into every process Run starts, including the sc stop at disposal.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, string> _env = new();

        public static async Task<LauncherApp> StartAsync(string hostArgs = "", bool bridge = true)
        {
            var app = new LauncherApp();
            try
            {
                // If Start throws, processes it has already started and the folder would be left
                // behind, so the instance is disposed before rethrowing.
                await app.Start(hostArgs, bridge);
            }
            catch (Exception)
            {
                await app.DisposeAsync();
                throw;
            }
            return app;
        }

        /// <summary>
        /// Runs npm ci at most once per test process, and only when node_modules is missing; Lazy's
        /// default thread-safe mode makes parallel starts wait for the one install.
        /// </summary>
        private static readonly Lazy<bool> NpmPackages = new Lazy<bool>(() =>
        {
            if (!Directory.Exists(Path.Combine(Root, "stubs", "electron-host", "node_modules")))
            {
                Process.Start(new ProcessStartInfo("npm", "ci --no-audit --no-fund") { WorkingDirectory = Path.Combine(Root, "stubs", "electron-host") }).WaitForExit();
            }
            return true;
        });

        private async Task Start(string hostArgs, bool bridge)
        {
            _ = NpmPackages.Value;
            Directory.CreateDirectory(Dir);
            ApiUrl = "http://127.0.0.1:" + FreePort();
            BridgeUrl = "http://127.0.0.1:" + FreePort();
            var control = FreePort();
            ControlUrl = "http://127.0.0.1:" + control;
            // AppSettings__ names map onto the AppSettings configuration section by the .NET
            // double-underscore convention, pointing the launcher at the stub API and hub.
            _env["XDG_CONFIG_HOME"] = Path.Combine(Dir, "config");
            _env["HOME"] = Dir;
            _env["AppSettings__Protocol"] = ApiUrl;
            _env["AppSettings__SignalR"] = ApiUrl + "/hub/general";
            _env["AppSettings__BridgePipeName"] = Path.GetFileName(Dir);
            _env["BRIDGE_STATE"] = Path.Combine(Dir, "bridge.json");
            _env["BRIDGE_PID"] = Path.Combine(Dir, "bridge.pid");
            _env["BRIDGE_CONTROL_URL"] = BridgeUrl;
            // stubs/bin goes first on PATH, so its scripts such as sc are found before system
            // commands.
            _env["PATH"] = Path.Combine(Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            _env["ELECTRON_PORT"] = FreePort().ToString();
            _env["ELECTRON_WEB_PORT"] = FreePort().ToString();
            _env["ELECTRON_CONTROL_PORT"] = control.ToString();
            _env["API_URLS"] = ApiUrl;

            // The API runs from an already built Debug net10.0 ApiServer.dll; nothing here builds
            // it.
            _api = Run("dotnet", Path.Combine(Root, "stubs", "api-server", "bin", "Debug", "net10.0", "ApiServer.dll") + " --urls " + ApiUrl);
            // The host is launched only once the API answers /stub/state.
            await Until(async () => (await Http.GetAsync(ApiUrl + "/stub/state")).IsSuccessStatusCode, "api stand-in");
            if (!bridge)
            {
                // sc start then finds no bridge stand-in to start
                _env["PATH"] = Path.Combine(Dir, "nobin") + ":" + Environment.GetEnvironmentVariable("PATH");
            }
            _host = Run("node", Path.Combine(Root, "stubs", "electron-host", "main.js") + " " + hostArgs);
            // Start counts as done only when a Login page URL shows up in the host's events,
            // waiting up to 60 seconds.
            await WaitEvent(e => Url(e).Contains("/Login/Index"), "the Login page", 60);
        }

        private Process Run(string file, string args)
        {
            // Output is redirected so it can be read asynchronously into Log; UseShellExecute must
            // be false for both the redirection and the Environment entries to apply.
            var psi = new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, WorkingDirectory = Root };
            foreach (var kv in _env)
            {
                psi.Environment[kv.Key] = kv.Value;
            }
            var p = Process.Start(psi);
            p.OutputDataReceived += (s, e) => { lock (Log) Log.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { lock (Log) Log.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        public string Logged()
        {
            lock (Log) return Log.ToString();
        }

        public async Task<JsonArray> Events() => (JsonArray)JsonNode.Parse(await Http.GetStringAsync(ControlUrl + "/events"));

        public async Task<JsonArray> Windows() => (JsonArray)JsonNode.Parse(await Http.GetStringAsync(ControlUrl + "/windows"));

        /// <summary>
        /// The first event (from the start) that matches.
        /// </summary>
        public async Task<JsonNode> WaitEvent(Func<JsonNode, bool> match, string what, int seconds = 30)
        {
            JsonNode found = null;
            // Each poll fetches the whole event list again from the start, so an event that
            // happened before the call still matches, and the earliest match wins.
            await Until(async () => (found = (await Events()).FirstOrDefault(e => match(e))) != null, what, seconds);
            return found;
        }

        /// <summary>
        /// The IPC messages sent to the pages on a channel.
        /// </summary>
        public async Task<JsonNode> WaitIpc(string channel, Func<JsonNode, bool> match = null, int seconds = 30)
        {
            return await WaitEvent(e => (string)e["type"] == "ipc" && (string)e["channel"] == channel && (match == null || match(e)), "ipc " + channel, seconds);
        }

        /// <summary>
        /// The open window whose URL contains the text.
        /// </summary>
        public async Task<int> Window(string urlPart, int seconds = 30)
        {
            int id = 0;
            await Until(async () =>
            {
                // Takes the last open match in the host's list; an id of 0 counts as not found.
                var w = (await Windows()).LastOrDefault(x => !(bool)x["closed"] && ((string)x["url"] ?? "").Contains(urlPart));
                id = w == null ? 0 : (int)w["id"];
                return id != 0;
            }, "window " + urlPart, seconds);
            return id;
        }

        public async Task<bool> IsOpen(string urlPart) => (await Windows()).Any(x => !(bool)x["closed"] && ((string)x["url"] ?? "").Contains(urlPart));

        public Task<JsonNode> Ipc(int window, string channel, params object[] args) => Post("/ipc", new { window, channel, args });

        public Task<JsonNode> Navigate(int window, string url) => Post("/navigate", new { window, url });

        public Task<JsonNode> Close(int window) => Post("/close", new { window });

        public Task<JsonNode> Tray(string label) => Post("/tray", new { label });

        public Task<JsonNode> AnswerFolderPicker(params string[] paths) => Post("/open-dialog", new { paths });

        /// <summary>
        /// Presses a button of the open dialog.
        /// </summary>
        public async Task<JsonNode> Answer(string select, string param = null)
        {
            var dialog = await Window("/Dialog/Index");
            // The choice goes to the dialog window as one JSON string argument, e.g.
            // {"select":"Yes","param":null}.
            return await Ipc(dialog, "dialog_select", JsonSerializer.Serialize(new { select, param }));
        }

        /// <summary>
        /// The open dialog's page.
        /// </summary>
        public async Task<string> DialogText()
        {
            var dialog = (await Windows()).Last(x => !(bool)x["closed"] && ((string)x["url"] ?? "").Contains("/Dialog/Index"));
            // Fetches the dialog's URL with a fresh GET rather than reading the window, and
            // decodes HTML entities so assertions can use plain text.
            return WebUtility.HtmlDecode(await Http.GetStringAsync((string)dialog["url"]));
        }

        /// <summary>
        /// Signs the account in on the inner sign-in window, as a person submitting the page.
        /// </summary>
        public async Task SignIn(string account)
        {
            var inner = await Window("/signin");
            var url = (string)(await Windows()).First(x => (int)x["id"] == inner)["url"];
            // The submit URL carries the token from the window's own query plus the account id.
            var token = HttpUtility.ParseQueryString(new Uri(url).Query).Get("token");
            await Navigate(inner, ApiUrl + "/signin/submit?token=" + token + "&account=" + account);
        }

        /// <summary>
        /// Signs in and waits for the home page's first data.
        /// </summary>
        public async Task<int> SignInHome(string account)
        {
            await SignIn(account);
            // WaitIpc matches the earliest init_complete ever logged, so on a second sign-in in
            // the same app this returns at once on the first one's event.
            await WaitIpc("init_complete");
            return await Window("/Home/Index");
        }

        public async Task<JsonNode> ApiState() => JsonNode.Parse(await Http.GetStringAsync(ApiUrl + "/stub/state"));

        public async Task<JsonNode> BridgeState() => JsonNode.Parse(await Http.GetStringAsync(BridgeUrl + "/state"));

        public async Task<JsonNode> Post(string url, object body)
        {
            // Absolute URLs, such as the API's /stub/ endpoints, are posted as given; relative
            // ones go to the host's control port.
            var res = await Http.PostAsync(url.StartsWith("http") ? url : ControlUrl + url, new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"));
            var text = await res.Content.ReadAsStringAsync();
            // An empty response body yields null rather than a parse error.
            return text.Length == 0 ? null : JsonNode.Parse(text);
        }

        public static string Url(JsonNode e) => (string)e["url"] ?? "";

        public static async Task Until(Func<Task<bool>> done, string what, int seconds = 30)
        {
            // Polls every 100 ms, and the deadline is checked after each try, so done always runs
            // at least once.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                try
                {
                    // An HttpRequestException counts as not done yet, which covers a server still
                    // starting; any other exception ends the wait.
                    if (await done())
                    {
                        return;
                    }
                }
                catch (HttpRequestException)
                {
                }
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("waited for " + what);
                }
                await Task.Delay(100);
            }
        }

        public async ValueTask DisposeAsync()
        {
            // Kill(true) ends the whole process tree, so processes started by the host end with
            // it.
            foreach (var p in new[] { _host, _api })
            {
                try
                {
                    p?.Kill(true);
                    p?.WaitForExit(5000);
                }
                catch (Exception)
                {
                }
            }
            // The bridge is started through sc, so it is stopped the same way and with this app's
            // environment.
            var sc = Run("bash", Path.Combine(Root, "stubs", "bin", "sc") + " stop BridgeService");
            sc.WaitForExit(5000);
            Http.Dispose();
            try
            {
                Directory.Delete(Dir, true);
            }
            catch (Exception)
            {
            }
            await Task.CompletedTask;
        }

        // Ports handed out in this run: the system can give a freed port again, and one start's
        // ports must all differ (a second listener on a port fails its start)
        private static readonly System.Collections.Generic.HashSet<int> Ports = new();

        private static int FreePort()
        {
            int port;
            do
            {
                // Binding to port 0 lets the system pick a free loopback port, which is released
                // at once. Ports.Add rejects a port already handed out, e.g. a second 41000, and
                // the loop asks again.
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
            }
            while (!Ports.Add(port));
            return port;
        }

        private static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Launcher.slnx")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }
}
