/*
 * End-to-end tests of the home page, each driving a launcher started by LauncherApp and checking
 * the host's event log, the stub API and bridge state, and the settings files under the app's
 * folder. The first test runs two launchers in turn. It carries one account's settings file from
 * the first launcher into the second one's fresh folder, to show that the saved choices still hold
 * after a restart. Arg, Config, Dialog and Loads come from SignInTests through the static using.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;
using Xunit;
using static Launcher.Tests.SignInTests;

namespace Launcher.Tests
{
    public class HomeTests
    {
        [Fact]
        public async Task HomeSendsItsDataOnceAndTheAccountSettingsOutliveARestart()
        {
            // Holds the account file's text, read before the first launcher is disposed, because
            // disposal deletes its whole folder.
            string settings;
            await using (var app = await LauncherApp.StartAsync())
            {
                var main = await app.SignInHome("1001");
                var list = await app.WaitIpc("update_content_list");
                // The pc_contents and browser_contents ids are joined into one string, so a single
                // assertion checks both lists and their order.
                Assert.Equal("pc02 pc01 | web01", string.Join(" ", JsonNode.Parse(Arg(list))["pc_contents"].AsArray().Select(c => (string)c["cuid"]))
                    + " | " + string.Join(" ", JsonNode.Parse(Arg(list))["browser_contents"].AsArray().Select(c => (string)c["cuid"])));
                // The event log holds every event since start, so only the seq comparison proves
                // that Main was shown after the content list was sent.
                await app.WaitEvent(e => (string)e["type"] == "shown" && (int)e["window"] == main && (int)e["seq"] > (int)list["seq"], "Main shown");
                Assert.Equal("1001-1001", (string)JsonNode.Parse(Arg(await app.WaitIpc("update_profile")))["account"]["friend_code"]);
                Assert.Equal(2, JsonNode.Parse(Arg(await app.WaitIpc("update_shop")))["info"]["items"].AsArray().Count);

                // リリースノートは一度だけ
                await app.Ipc(main, "load_anime_completed");
                await app.Window("/ReleaseNotes/Index");
                // The second load_anime_completed must not reopen the release notes, and the Loads
                // count of one below checks that.
                await app.Ipc(main, "load_anime_completed");
                await app.Ipc(main, "bs_change_setting", "{\"target_name\":\"auto_login\",\"target_value\":\"true\"}");
                await app.WaitIpc("setting_change_result", e => Arg(e).Contains("auto_login"));
                await app.Ipc(main, "content_login_instruction", "pc02");
                // pc02 has no agreement yet, so asking to log into it opens its terms page first.
                var terms = await app.Window("/Terms/Content?cuid=pc02");
                await app.Ipc(terms, "bs_change_setting", "{\"target_name\":\"terms_agree\",\"cuid\":\"pc02\",\"target_value\":\"true\"}");
                await app.WaitIpc("setting_change_result", e => Arg(e).Contains("terms_agree"));
                Assert.Equal(1, await Loads(app, "/ReleaseNotes/Index"));
                settings = File.ReadAllText(Path.Combine(app.Dir, "config", "Ocean", "Launcher", "1001.json"));
            }

            await using var app2 = await LauncherApp.StartAsync();
            // The second launcher has a new temp folder, and the saved file is put in place before
            // sign-in so it is there when the account is loaded.
            File.WriteAllText(Path.Combine(app2.Dir, "config", "Ocean", "Launcher", "1001.json"), settings);
            var main2 = await app2.SignInHome("1001");
            await app2.Ipc(main2, "load_anime_completed");
            await app2.Ipc(main2, "content_login_instruction", "pc02");
            // With the terms already agreed, pc02 now goes straight to its content login page.
            await app2.Window("/ContentLogin/Index?cuid=pc02");
            // Both counts cover only this second launcher's events, so zero means neither page was
            // loaded after the restart.
            Assert.Equal(0, await Loads(app2, "/ReleaseNotes/Index") + await Loads(app2, "/Terms/"));
            var file = Config(app2, "1001");
            Assert.True((bool)file["auto_login"]);
            Assert.Equal("[\"pc02\"]", file["terms_agree"].ToJsonString());
        }

        [Fact]
        public async Task SignOutClearsTheSessionAndOpensANewSignIn()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            await app.Ipc(main, "user_logout");
            Assert.Contains("Sign out of Ocean Launcher?", await Dialog(app));
            await app.Answer("Yes");
            var logout = await app.Window("/signout?token=");
            Assert.False(await app.IsOpen("/Home/Index"));
            // The sign-out token is read from the window's URL query, as SignIn does for sign-in.
            var token = HttpUtility.ParseQueryString(new Uri((string)(await app.Windows()).First(w => (int)w["id"] == logout)["url"]).Query).Get("token");
            await app.Navigate(logout, app.ApiUrl + "/signout/submit?token=" + token);
            await app.WaitEvent(e => (string)e["type"] == "host-hook" && (string)e["name"] == "all_clear_cookie", "cookies cleared");
            // Two Login loads means the one from start plus a new one after sign-out, and zero hub
            // clients shows that the hub connection was dropped.
            await LauncherApp.Until(async () => await Loads(app, "/Login/Index") == 2 && !await app.IsOpen("/signout") && (int)(await app.ApiState())["hub_clients"] == 0, "a new Login window, Logout closed, hub left");
            var bridge = await app.BridgeState();
            Assert.Equal("Logout", (string)bridge["last_action"]);
            Assert.Null(bridge["acc_id"]);
            Assert.Equal("[\"1001\"]", (await app.ApiState())["signed_out"].ToJsonString());

            // 新しいサインイン画面でもう一度(端末IDは同じ)
            await app.SignIn("1001");
            await LauncherApp.Until(async () => (await app.ApiState())["logs"].AsArray().Count == 2, "second sign-in");
            var device = (string)Config(app, "device")["device_id"];
            Assert.All((await app.ApiState())["logs"].AsArray(), l => Assert.Equal(device, (string)l["request"]["device_id"]));
        }

        [Fact]
        public async Task AnUnhandledErrorRendersTheErrorPageAndReportsItsStackTrace()
        {
            await using var app = await LauncherApp.StartAsync();
            var init = LauncherApp.Url(await app.WaitEvent(e => LauncherApp.Url(e).Contains("/Init/Index"), "Init page"));
            var web = init.Substring(0, init.IndexOf("/Init/"));
            // ダイアログがないときの/Dialog/Indexは例外
            var res = await app.Http.GetAsync(web + "/Dialog/Index");
            Assert.Equal(HttpStatusCode.InternalServerError, res.StatusCode);
            Assert.Contains("An error occurred.", await res.Content.ReadAsStringAsync());
            // The stack trace is polled for because it reaches the stub API separately from the
            // HTTP response.
            await LauncherApp.Until(async () => (await app.ApiState())["stack_traces"].AsArray().Count == 1, "stack trace sent");
            var trace = (await app.ApiState())["stack_traces"][0];
            Assert.Contains("DialogController.Index", (string)trace["stack_trace"]);
            Assert.Contains("An error occurred.", await app.Http.GetStringAsync(web + "/Error/IframeError"));
        }
    }
}
