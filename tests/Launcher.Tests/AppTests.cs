/*
 * End-to-end tests of the tray and quit, maintenance and API error dialogs, and the launcher's
 * self-update, run against the stub API and bridge through LauncherApp. Because the launcher may
 * exit during a test, results are read from app.Logged(), the combined output of host and
 * launcher, and Line waits for the first output line that holds all given texts. Update is the
 * entry point of the self-update tests: it sets the stub's version reply, has the bridge ask for
 * the update until a launcher receives it, and returns the update window's id. Dialogs are
 * numbered from start through AccountTests.Dialog.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// Tray and quit, maintenance and API errors, and the launcher's self-update.
    /// </summary>
    public class AppTests
    {
        // The self-update's download, named as LauncherUpdateController names it
        private static readonly string Starter = Path.Combine(LauncherApp.Root, "src", "Launcher\\LauncherStarter");

        // The first line of the output (the host's events, the launcher's log) that holds the texts
        private static async Task<string> Line(LauncherApp app, params string[] texts)
        {
            // line is set inside the condition so the matching line is kept once Until stops;
            // texts.All(l.Contains) needs every text in the same line, e.g. both the loaded type
            // and the update page URL.
            string line = null;
            await LauncherApp.Until(() => Task.FromResult((line = app.Logged().Split('\n').FirstOrDefault(l => texts.All(l.Contains))) != null), string.Join(" ", texts));
            return line;
        }

        // The host records the quit and exits
        private static Task Quit(LauncherApp app) => Line(app, "\"type\":\"quit\"");

        /// <summary>
        /// Uses the same dialog counter as AccountTests, counted from start.
        /// </summary>
        private static Task<string> Dialog(LauncherApp app, int n) => AccountTests.Dialog(app, n);

        /// <summary>
        /// The bridge's state file, read after quitting to see the last action it recorded.
        /// </summary>
        private static string BridgeFile(LauncherApp app) => File.ReadAllText(Path.Combine(app.Dir, "bridge.json"));

        // Opens the update window as the bridge service asks for it. Its event is read from the
        // host's output, which stays when the launcher quits at once and the host ends with it.
        private static async Task<int> Update(LauncherApp app, object version = null)
        {
            // With no version given an empty object is posted, so the stub's version reply is
            // always set before the update is asked for.
            await app.Post(app.ApiUrl + "/stub/app-version", version ?? new { });
            // sent stays 0 until the launcher is listening, so the request is repeated until at
            // least one receiver got it.
            await LauncherApp.Until(async () => (int)(await app.Post(app.BridgeUrl + "/update-launcher", new { contents = "pc01" }))["sent"] > 0, "the launcher listening");
            // The update window's id comes from the host's loaded event for the update page.
            return (int)JsonNode.Parse(await Line(app, "\"type\":\"loaded\"", "/LauncherUpdate/Index?contents=pc01"))["window"];
        }

        [Fact]
        public async Task NotPlayableVersionUpdatesTheLauncherThroughTheStarter()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            // The content list call now fails with NotPlayableVersion, which leads to the update
            // question.
            await app.Post(app.ApiUrl + "/stub/error", new { api = "/api/content/list", error_code = "NotPlayableVersion" });
            await app.Ipc(main, "get_content_list", "");
            Assert.Contains("A new version of Ocean Launcher is available.", await Dialog(app, 1));
            await app.Answer("Yes");
            var progress = JsonNode.Parse(await Line(app, "\"channel\":\"download-progress\""))["args"];
            Assert.Equal((int)progress[1], (int)progress[0]);
            await Line(app, "\"channel\":\"download-complete\"");
            // Only the start of the line is matched: the starter is launched from the Starter
            // path, whatever its arguments.
            await Line(app, "=== AppStart => True exePath => " + Starter + " arguments => ");
            await Line(app, "launcher 1.0.1.0");
            await Quit(app);
        }

        [Fact]
        public async Task SelfUpdateWithoutUpdateInTrayStartClosesTheWindowAndForceUpdateFinishes()
        {
            await using var app = await LauncherApp.StartAsync("--startup-tray --force-update");
            var update = await Update(app, new { version = "1.0.0.0" });
            await app.WaitEvent(e => (string)e["type"] == "closed" && (int)e["window"] == update, "the update window closed");
            Assert.Contains("updated: ", await Dialog(app, 1));
            await app.Answer("Yes");
            await Quit(app);
        }

        [Fact]
        public async Task SelfUpdateWithoutUpdateQuits()
        {
            await using var app = await LauncherApp.StartAsync();
            // Without the tray start no update means an immediate quit, with no dialog at all.
            await Update(app, new { version = "1.0.0.0" });
            await Quit(app);
            Assert.DoesNotContain("/Dialog/Index", app.Logged());
        }

        [Fact]
        public async Task SelfUpdateHashMismatchDeletesTheFile()
        {
            await using var app = await LauncherApp.StartAsync();
            // A sha256 that does not match the download makes the launcher report the file invalid
            // and delete it.
            await Update(app, new { sha256 = new string('0', 64) });
            Assert.Contains("The update file is not valid.", await Dialog(app, 1));
            Assert.False(File.Exists(Starter));
            await app.Answer("Yes");
            await Quit(app);
        }

        [Fact]
        public async Task SelfUpdateLargerThanTheFreeSpaceStopsTheDownload()
        {
            await using var app = await LauncherApp.StartAsync();
            // a download larger than any drive: its first bytes come at once, the rest never
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            _ = Task.Run(async () =>
            {
                using var client = await server.AcceptTcpClientAsync();
                await client.GetStream().ReadAsync(new byte[4096]);
                // The Content-Length is larger than any free space, while the body sent is only a
                // few bytes.
                await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1000000000000000000\r\n\r\n#!/bin/sh\n"));
                // Holds the connection open so the download cannot finish; the launcher must
                // refuse from the length alone.
                await Task.Delay(30000);
            });
            await Update(app, new { url = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/launcher" });
            Assert.Contains("There is not enough free disk space.", await Dialog(app, 1));
            await app.Answer("Yes");
            await Quit(app);
            // The refusal comes before any download progress is reported.
            Assert.DoesNotContain("download-progress", app.Logged());
            server.Stop();
        }

        [Fact]
        public async Task SelfUpdateVersionCheckFailureShowsAnError()
        {
            await using var app = await LauncherApp.StartAsync();
            // With the API under maintenance the version check fails: first the maintenance
            // dialog, then the version error.
            await app.Post(app.ApiUrl + "/stub/api-maintenance", new { on = true });
            await Update(app);
            await Dialog(app, 1);
            await app.Answer("Yes");
            Assert.Contains("The version information could not be read.", await Dialog(app, 2));
            await app.Answer("Yes");
            await Quit(app);
        }

        [Fact]
        public async Task ClosingMainHidesToTrayAndTrayQuitQuits()
        {
            await using var app = await LauncherApp.StartAsync();
            // Closing the signed-in main window asks first, since app_quit_dialog_display is still
            // on.
            await app.Close(await app.SignInHome("1001"));
            var text = await Dialog(app, 1);
            Assert.Contains("The launcher keeps running in the task tray.", text);
            Assert.Contains("Don't ask again", text);
            // ticked: the dialog page turns its setting off, then OK
            await app.Ipc(await app.Window("/Dialog/Index"), "bs_change_setting", JsonSerializer.Serialize(new { target_name = "app_quit_dialog_display", target_value = "false" }));
            var settings = Path.Combine(app.Dir, "config", "Ocean", "Launcher", "1001.json");
            // Matches the exact JSON text, so it relies on the file being written indented, with a
            // space after the colon.
            await LauncherApp.Until(() => Task.FromResult(File.ReadAllText(settings).Contains("\"app_quit_dialog_display\": false")), "the setting saved");
            await app.Answer("Yes");
            await app.Tray("Show");
            var main = await app.Window("/Home/Index");
            await app.Ipc(main, "show_shop", "");
            await app.Window("/Shop/Index");
            // no question now: the other windows close with it
            await app.Close(main);
            // The shop closes with main while the launcher keeps running in the tray.
            await LauncherApp.Until(async () => !await app.IsOpen("/Shop/Index"), "the shop window closed");
            await app.Tray("Quit");
            await Quit(app);
        }

        [Fact]
        public async Task TrayQuitInTrayStartAsksTheBridgeServiceState()
        {
            await using var app = await LauncherApp.StartAsync("--startup-tray");
            var main = await app.SignInHome("1001");
            await app.Ipc(main, "open_install_window", "pc01");
            await app.Ipc(await app.Window("/Install/Index"), "install_start", JsonSerializer.Serialize(new { cuid = "pc01", install_dir = app.Dir }));
            // Starting the install opens a confirm dialog, answered Yes.
            await Dialog(app, 1);
            await app.Answer("Yes");
            // ?[] keeps the check false instead of throwing while pc01 has no entry yet.
            await LauncherApp.Until(async () => (string)(await app.BridgeState())["contents"]["pc01"]?["content_state"] == "InstallDownloading", "installing");
            await app.Tray("Quit");
            Assert.Contains("A content is being installed or updated.", await Dialog(app, 2));
            // Quitting while installing asks first; Cancel keeps the launcher running and lets the
            // install finish.
            await app.Answer("Cancel");
            await LauncherApp.Until(async () => (bool)(await app.BridgeState())["contents"]["pc01"]["installed"], "installed");

            await app.Ipc(main, "bs_content_play", JsonSerializer.Serialize(new { cuid = "pc01" }));
            // The content writes a started file whose first word is its process id.
            var started = Path.Combine(app.Dir, "SkyHarbor", "started");
            await LauncherApp.Until(() => Task.FromResult(File.Exists(started)), "the content started");
            await app.Tray("Quit");
            Assert.Contains("A content is running.", await Dialog(app, 3));
            await app.Answer("Yes");
            // After Yes, this waits until /proc has no entry for that id, i.e. the content process
            // has ended.
            await LauncherApp.Until(() => Task.FromResult(!Directory.Exists("/proc/" + File.ReadAllText(started).Split(' ')[0])), "the content ended");
            await app.Tray("Quit");
            await Quit(app);
            // After the last tray quit the bridge has recorded StopService.
            Assert.Contains("\"last_action\": \"StopService\"", BridgeFile(app));
        }

        [Fact]
        public async Task MaintenanceAndApiErrorsInTrayStart()
        {
            await using var app = await LauncherApp.StartAsync("--startup-tray");
            var main = await app.SignInHome("1001");
            await app.Post(app.ApiUrl + "/stub/api-maintenance", new { on = true, title = "Down", message = "Back soon" });
            await app.Ipc(main, "get_content_list", "");
            Assert.Contains("Back soon", await Dialog(app, 1));
            // Maintenance closes the home window while the launcher stays in the tray.
            Assert.False(await app.IsOpen("/Home/Index"));
            await app.Answer("Yes");
            await app.Post(app.ApiUrl + "/stub/api-maintenance", new { on = false });

            await app.Tray("Show");
            // Two init_complete events mean home has loaded again after Show.
            await LauncherApp.Until(async () => (await app.Events()).Count(e => (string)e["channel"] == "init_complete") == 2, "home again");
            await app.Post(app.ApiUrl + "/stub/maintenance", new { type = "All", on = true });
            // Maintenance of type All gives its own message and again closes home.
            Assert.Contains("The service is under maintenance.", await Dialog(app, 2));
            Assert.False(await app.IsOpen("/Home/Index"));
            await app.Answer("Yes");

            await app.Post(app.ApiUrl + "/stub/error", new { api = "/api/content/list", error_code = "FraudAccess" });
            await app.Tray("Show");
            // The FraudAccess error is hit when Show loads home and its content list again.
            Assert.Contains("An invalid access was detected.", await Dialog(app, 3));
            Assert.False(await app.IsOpen("/Home/Index"));
            await app.Answer("Yes");

            await app.Post(app.ApiUrl + "/stub/error", new { api = "/api/content/list", error_code = "InvalidSession" });
            await app.Tray("Show");
            // An expired session ends the launcher after its dialog, and the bridge records Quit.
            Assert.Contains("Your session has expired.", await Dialog(app, 4));
            await app.Answer("Yes");
            await Quit(app);
            Assert.Contains("\"last_action\": \"Quit\"", BridgeFile(app));
        }

        [Fact]
        public async Task NoValidContentQuits()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            await app.Post(app.ApiUrl + "/stub/error", new { api = "/api/content/list", error_code = "NoValidContent" });
            await app.Ipc(main, "get_content_list", "");
            // NoValidContent closes home and quits once the dialog is answered.
            Assert.Contains("No content is available.", await Dialog(app, 1));
            Assert.False(await app.IsOpen("/Home/Index"));
            await app.Answer("Yes");
            await Quit(app);
        }
    }
}
