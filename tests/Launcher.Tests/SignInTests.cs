/*
 * End-to-end sign-in tests against a LauncherApp, plus one in-process test of the device id
 * helper. Each UI test signs in by navigating the inner sign-in window with a token and an account
 * id. The outcome (normal, suspended, two-step) follows from the account id. The tests then check
 * dialogs, IPC messages, API and bridge state and the settings files. Its internal helpers are
 * shared with HomeTests through a static using.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.Logging.Abstractions;
using Ocean.Launcher.Libraries.Helper;
using Xunit;

namespace Launcher.Tests
{
    public class SignInTests
    {
        [Fact]
        public async Task SignInLoadsTheAccountTellsHubAndBridgeAndOpensHome()
        {
            await using var app = await LauncherApp.StartAsync();
            await app.Window(app.ApiUrl + "/signin?token=");
            await app.SignIn("1001");
            await app.Window("/Home/Index");
            // These arrive at different times, so all three are polled together before the
            // single-shot asserts below.
            await LauncherApp.Until(async () => !await app.IsOpen("/Login/Index") && (await app.ApiState())["logs"].AsArray().Count == 1
                && (await app.ApiState())["hub_messages"].AsArray().Count == 1, "Login closed, log and hub message sent");
            Assert.Contains("[API] /api/login/state start", app.Logged());
            var api = await app.ApiState();
            var log = api["logs"][0];
            Assert.Equal("/api/login/log/save", (string)log["api"]);
            Assert.Equal("1001", (string)log["request"]["acc_id"]);
            Assert.Equal((string)Config(app, "device")["device_id"], (string)log["request"]["device_id"]);
            // Compared as exact JSON text, so key order matters.
            Assert.Equal("{\"method\":\"SendLoginState\",\"acc_id\":\"1001\",\"value\":\"Online\"}", api["hub_messages"].AsArray().Single().ToJsonString());
            Assert.Equal(1, (int)api["hub_clients"]);
            var bridge = await app.BridgeState();
            Assert.Equal("Login", (string)bridge["last_action"]);
            Assert.Equal("1001", (string)bridge["acc_id"]);
            // A new account's settings file starts with auto_login false.
            Assert.False((bool)Config(app, "1001")["auto_login"]);

            // メンテナンス通知(ハブ)
            await app.Post(app.ApiUrl + "/stub/maintenance", new { type = "All", on = true });
            // The hub maintenance push replaces Home with a dialog.
            Assert.Contains("The service is under maintenance.", await Dialog(app));
            Assert.False(await app.IsOpen("/Home/Index"));
        }

        [Fact]
        public async Task SuspendedFailedAndMaintenanceSignInsShowTheirDialogs()
        {
            await using var app = await LauncherApp.StartAsync();
            var login = await app.Window("/Login/Index");
            await app.SignIn("1004");
            // Passing true closes each dialog unanswered, so the next step starts with no dialog
            // open.
            Assert.Contains("This account is suspended until 2099/12/31 23:59.", await Dialog(app, true));
            await Fresh(app, login);
            await app.SignIn("1005");
            Assert.Contains("This account is suspended.", await Dialog(app, true));
            await Fresh(app, login);
            // Asking for the login state with no sign-in submitted since the fresh page yields the
            // failure dialog.
            await app.Ipc(login, "get_login_state");
            Assert.Contains("Sign-in failed.", await Dialog(app, true));

            await app.Post(app.ApiUrl + "/stub/api-maintenance", new { on = true, title = "Down", message = "Back at noon" });
            // With API maintenance on, going back to sign-in shows the maintenance message and
            // closes Login.
            await app.Ipc(login, "back_login");
            Assert.Contains("Back at noon", await Dialog(app));
            Assert.False(await app.IsOpen("/Login/Index"));
        }

        [Fact]
        public async Task TwoStepCodeChecksResendsExpiresAndSignsIn()
        {
            await using var app = await LauncherApp.StartAsync();
            var login = await app.Window("/Login/Index");
            await app.SignIn("1002");
            Assert.Equal("baba@example.com", Arg(await app.WaitIpc("show_authcode_confirm")));
            // The code form is expected while the inner sign-in page is hidden.
            await app.WaitEvent(e => (string)e["type"] == "hidden", "the sign-in page hidden");
            await app.Ipc(login, "check_authcode", "");
            await CodeResult(app, "Enter the authentication code.", false);
            await app.Ipc(login, "check_authcode", "000000");
            await CodeResult(app, "The authentication code is wrong.", false);

            await app.Ipc(login, "resend_authcode_request");
            Assert.Contains("Send the authentication code again?", await Dialog(app));
            await app.Answer("Yes");
            // The resend is seen through the code stored in the stub for 1002 changing.
            await LauncherApp.Until(async () => (string)(await app.ApiState())["auth_codes"]["1002"]["code"] != "246810", "code mailed again");

            await app.Post(app.ApiUrl + "/stub/authcode-expire", new { acc_id = "1002" });
            // The current, now expired, code is read from the stub, so only the expiry can cause
            // the failure.
            await app.Ipc(login, "check_authcode", (string)(await app.ApiState())["auth_codes"]["1002"]["code"]);
            // Expiry disables input, unlike the two earlier failures.
            await CodeResult(app, "The authentication code has expired. Sign in again.", true);

            await Fresh(app, login);
            await app.WaitIpc("hide_authcode_confirm");
            await app.SignIn("1002");
            // The count must reach 2 because the event log keeps the first form's message, which
            // WaitIpc would return at once.
            await LauncherApp.Until(async () => (await app.Events()).Count(e => (string)e["channel"] == "show_authcode_confirm") == 2, "second code form");
            await app.Ipc(login, "check_authcode", "246810");
            // No init_complete was logged before, so this wait is for this sign-in.
            await app.WaitIpc("init_complete");
            Assert.Equal("1002", (string)(await app.BridgeState())["acc_id"]);
        }

        [Fact]
        public void DeviceIdIsMadeOnceAndKept()
        {
            var dir = Path.Combine(Path.GetTempPath(), "lt-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            var before = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // The helper is pointed at a temp folder through XDG_CONFIG_HOME, and the old value is
            // restored in finally.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            try
            {
                var file = Path.Combine(dir, "Ocean", "Launcher", "device.json");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // A whitespace-only id must be treated as missing and replaced.
                File.WriteAllText(file, "{\"device_id\": \" \"}");
                var id = new UserSettingDataHelper(NullLogger<UserSettingDataHelper>.Instance).GetDeviceId();
                Assert.False(string.IsNullOrWhiteSpace(id));
                Assert.Equal(id, (string)JsonNode.Parse(File.ReadAllText(file))["device_id"]);
                var again = new UserSettingDataHelper(NullLogger<UserSettingDataHelper>.Instance);
                // A second instance reads the stored id back, and repeated calls do not change it.
                Assert.Equal(id, again.GetDeviceId());
                Assert.Equal(id, again.GetDeviceId());
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", before);
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The first IPC argument read as a string; JSON payloads are passed as text and parsed by
        /// callers.
        /// </summary>
        internal static string Arg(JsonNode e) => (string)e["args"][0];

        /// <summary>
        /// Reads name.json under the app's config folder, e.g. 1001 for an account's settings or
        /// device for the device id.
        /// </summary>
        internal static JsonNode Config(LauncherApp app, string name) =>
            JsonNode.Parse(File.ReadAllText(Path.Combine(app.Dir, "config", "Ocean", "Launcher", name + ".json")));

        /// <summary>
        /// The open dialog's text; close: the person closes it without answering.
        /// </summary>
        internal static async Task<string> Dialog(LauncherApp app, bool close = false)
        {
            // Waits for an open dialog and reads its page before closing it, because DialogText
            // needs the window still open.
            var id = await app.Window("/Dialog/Index");
            var text = await app.DialogText();
            if (close)
            {
                await app.Close(id);
            }
            return text;
        }

        /// <summary>
        /// back_login: a fresh sign-in page in the inner window.
        /// </summary>
        private static async Task Fresh(LauncherApp app, int login)
        {
            // The load count taken before back_login makes the wait need a new sign-in page load,
            // not the one already there.
            var n = await Loads(app, "/signin?token=");
            await app.Ipc(login, "back_login");
            await LauncherApp.Until(async () => await Loads(app, "/signin?token=") > n
                && (await app.Windows()).Any(w => (bool)w["shown"] && !(bool)w["closed"] && LauncherApp.Url(w).Contains("/signin?token=")), "a fresh sign-in page");
        }

        /// <summary>
        /// Counts loaded events across the whole run, so callers compare against a known earlier
        /// count or total.
        /// </summary>
        internal static async Task<int> Loads(LauncherApp app, string urlPart) =>
            (await app.Events()).Count(e => (string)e["type"] == "loaded" && LauncherApp.Url(e).Contains(urlPart));

        /// <summary>
        /// The expected argument is rebuilt as exact JSON text, so spacing and key order must match
        /// what the launcher sends.
        /// </summary>
        private static Task<JsonNode> CodeResult(LauncherApp app, string message, bool disabled) =>
            app.WaitIpc("check_authcode_result", e => Arg(e) == "{\"isSuccess\":false,\"message\":\"" + message + "\",\"inputDisabled\":" + (disabled ? "true" : "false") + "}");
    }
}
