/*
 * End-to-end tests that start the launcher through LauncherApp, sign in and drive the home window
 * with IPC messages, then check the replies it sends back, the stub API's and bridge's recorded
 * state, and files under app.Dir. The tests wait on events or conditions with WaitIpc, WaitEvent
 * and Until instead of fixed delays, so each send is followed by the wait for its reply before the
 * next step depends on it. Dialog is shared with AppTests and counts dialog pages loaded since
 * start, so a test passes 1, 2, 3 in the order its dialogs appear.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// Settings, profile, shop and social jobs of the home window (account 1001).
    /// </summary>
    public class AccountTests
    {
        // The first argument of an IPC message, parsed as JSON
        private static JsonNode Arg(JsonNode e) => JsonNode.Parse((string)e["args"][0]);

        /// <summary>
        /// Waits for the setting_change_result whose first argument names this target; match
        /// narrows it further, e.g. to a failed result, so a failure on a field is not confused
        /// with an earlier success on the same field.
        /// </summary>
        private static Task<JsonNode> Result(LauncherApp app, string name, Func<JsonNode, bool> match = null)
            => app.WaitIpc("setting_change_result", e => (string)Arg(e)["target_name"] == name && (match == null || match(Arg(e))));

        /// <summary>
        /// Finds the window by id in the host's window list; First throws if no window has that id.
        /// </summary>
        private static async Task<string> UrlOf(LauncherApp app, int window) => LauncherApp.Url((await app.Windows()).First(w => (int)w["id"] == window));

        // The text of the n-th dialog since the start, once it has loaded
        internal static async Task<string> Dialog(LauncherApp app, int n)
        {
            // Loaded dialog events are counted from the start, so with n = 2 this waits until a
            // second dialog page has loaded; the text is then read from the dialog now shown.
            await LauncherApp.Until(async () => (await app.Events()).Count(e => (string)e["type"] == "loaded" && LauncherApp.Url(e).Contains("/Dialog/Index")) >= n, n + " dialogs");
            return await app.DialogText();
        }

        /// <summary>
        /// Serializes the anonymous object to the JSON string the launcher expects as the message
        /// argument.
        /// </summary>
        private static string Send(object item) => JsonSerializer.Serialize(item);

        [Fact]
        public async Task SettingsPagesAndChangesGoToUserFileOrBridge()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            // Keeps only scheme, host and port of the home page, so other pages of the same server
            // can be fetched directly over HTTP.
            var home = new Uri(await UrlOf(app, main)).GetLeftPart(UriPartial.Authority);
            Assert.Contains("Sign in automatically", await app.Http.GetStringAsync(home + "/Home/Settings"));

            await app.Ipc(main, "get_settings", "general");
            // update_settings echoes the settings page that was asked for.
            Assert.Equal("general", (string)(await app.WaitIpc("update_settings"))["args"][0]);

            // blank name or value: ignored; local item: written to the user's file
            await app.Ipc(main, "bs_change_setting", Send(new { target_name = "", target_value = "true" }));
            // A value of only a space counts as blank, like the empty name before it; the wait
            // below has no match filter, so these two sends must not produce an auto_login result.
            await app.Ipc(main, "bs_change_setting", Send(new { target_name = "auto_login", target_value = " " }));
            await app.Ipc(main, "bs_change_setting", Send(new { target_name = "auto_login", target_value = "true" }));
            var local = Arg(await Result(app, "auto_login"));
            Assert.True((bool)local["isSuccess"]);
            Assert.Equal("true", (string)local["target_value"]);
            // The user's settings file is named after the account id.
            var file = Path.Combine(app.Dir, "config", "Ocean", "Launcher", "1001.json");
            Assert.True((bool)JsonNode.Parse(File.ReadAllText(file))["auto_login"]);

            // bridge item: the bridge keeps it
            await app.Ipc(main, "bs_change_setting", Send(new { target_name = "download_limit", target_value = "5" }));
            Assert.True((bool)Arg(await Result(app, "download_limit"))["isSuccess"]);
            // A bridge item is kept in the bridge's settings for pc, not in the user's file.
            Assert.Equal("5", (string)(await app.BridgeState())["settings"]["pc"]["download_limit"]);
            // After a bridge change the home server fetches the bridge settings again; the wait
            // ends once TotalSettings shows the content's title.
            await LauncherApp.Until(async () => (await app.Http.GetStringAsync(home + "/Home/TotalSettings")).Contains("Sky Harbor"), "bridge settings fetched again");

            // bridge failure (moving a content that is not installed)
            await app.Ipc(main, "bs_change_setting", Send(new { target_name = "install_location", target_value = app.Dir, cuid = "pc01" }));
            // pc01 is not installed in this run, so the bridge refuses the move and the result
            // carries the generic failure message.
            var failed = Arg(await Result(app, "install_location"));
            Assert.False((bool)failed["isSuccess"]);
            Assert.Equal("The change could not be saved.", (string)failed["message"]);
        }

        [Fact]
        public async Task ProfileChangesUpdateApiHubAndProfile()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            // Sends one profile change and waits for its result with the expected success flag, so
            // a later refused change on the same field is not matched to the earlier saved one.
            async Task<JsonNode> Change(string type, string value, bool success = true)
            {
                await app.Ipc(main, "change_profile", Send(new { update_type = type, value }));
                return Arg(await Result(app, type, r => (bool)r["isSuccess"] == success));
            }
            Assert.Equal("User name was saved.", (string)(await Change("name", "Kato"))["message"]);
            await app.WaitIpc("update_profile", e => (string)Arg(e)["account"]["name"] == "Kato");
            Assert.Equal("Comment was saved.", (string)(await Change("comment", "Hello"))["message"]);
            // A saved avatar change answers with an empty message.
            Assert.Equal("", (string)(await Change("avatar_id", "av02"))["message"]);
            await Change("disclosure_scope", "2");
            await Change("community_state_disclosure", "1");
            // 17 characters is one over the name limit of 16; the next line uses 101, one over the
            // comment limit of 100.
            Assert.Equal("The name must be 1 to 16 characters.", (string)(await Change("name", new string('n', 17), false))["message"]);
            Assert.Equal("The comment must be at most 100 characters.", (string)(await Change("comment", new string('c', 101), false))["message"]);
            // A scope that is not a number is refused, and the result gives back the stored value
            // 2 set above.
            Assert.Equal("2", (string)(await Change("disclosure_scope", "Nobody", false))["target_value"]);
            await app.Ipc(main, "change_community_state", "1");

            var account = (await app.ApiState())["accounts"]["1001"]["account"];
            Assert.Equal("Kato", (string)account["name"]);
            Assert.Equal("av02", (string)account["avatar_id"]);
            // Hub messages may arrive after the IPC replies, so this waits until all seven are
            // recorded before reading them.
            await LauncherApp.Until(async () => (await app.ApiState())["hub_messages"].AsArray().Count == 7, "hub messages");
            var hub = (await app.ApiState())["hub_messages"].AsArray().Select(m => (string)m["method"] + " " + (string)m["value"]);
            // The order is checked: the sign-in's Online first and Offline last; the SendProfile
            // messages carry an empty value.
            Assert.Equal(new[] { "SendLoginState Online", "SendProfile ", "SendProfile ", "SendProfile ", "SendProfile ", "SendLoginStateSettings 1", "SendLoginState Offline" }, hub);
        }

        [Fact]
        public async Task ShopExchangesUsesAndReleasesAnItem()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            await app.Ipc(main, "show_shop", "");
            var shop = await app.Window("/Shop/Index");
            // The same exchange_item message is sent three times: the first exchanges the item,
            // the second offers to use it, the third offers to stop using it.
            await app.Ipc(shop, "exchange_item", "item_iditem_av02");
            Assert.Equal("item_av02", (string)(await app.WaitIpc("show_exchange_dialog_reply"))["args"][0]);
            // The account's coin balance after the exchange is 200.
            Assert.Equal(200, (int)Arg(await app.WaitIpc("update_achievement"))["coin"]);
            await app.Ipc(shop, "exchange_item", "item_iditem_av02");
            // The use dialog also receives the item's image name.
            Assert.Equal("[\"item_av02\",\"dog.png\"]", (await app.WaitIpc("show_use_dialog_reply"))["args"].ToJsonString());
            await app.Ipc(shop, "exchange_item", "item_iditem_av02");
            Assert.Equal("item_av02", (string)(await app.WaitIpc("show_unuse_dialog_reply"))["args"][0]);
            // Only the first send spent coins: the API still shows 200, and the item is the
            // account's first owned item.
            var account = (await app.ApiState())["accounts"]["1001"];
            Assert.Equal(200, (int)account["coin"]);
            Assert.Equal("item_av02", (string)account["owned_items"][0]);

            await app.Ipc(main, "show_achievement", "coin");
            // Fetches the achievement window's page to check the coin count it renders.
            Assert.Contains("Coins: 200", await app.Http.GetStringAsync(await UrlOf(app, await app.Window("/Achievement/Index?param=coin"))));
        }

        [Fact]
        public async Task SocialWindowRoomsMaintenanceAndLinks()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            await app.Ipc(main, "show_social_window", "1");
            var social = await app.Window("/Social/Index?param=1");
            // A new social window first asks for its whole list.
            Assert.Equal("all", (string)(await app.WaitIpc("req_update_social_list", e => (int)e["window"] == social))["args"][0]);
            await app.Ipc(main, "send_social", "pc01");
            // send_social from home is passed on to the open social window as send_room.
            Assert.Equal("pc01", (string)(await app.WaitIpc("send_room", e => (int)e["window"] == social))["args"][0]);
            await app.Ipc(main, "show_social_window", "");
            // Asking again while it is open focuses the existing social window.
            await app.WaitEvent(e => (string)e["type"] == "focused" && (int)e["window"] == social, "social focused");

            await app.Post(app.ApiUrl + "/stub/maintenance", new { type = "Social", on = true });
            // Turning social maintenance on shows a dialog and closes the social window.
            Assert.Contains("The social features are under maintenance.", await Dialog(app, 1));
            Assert.False(await app.IsOpen("/Social/Index"));
            await app.Answer("Yes");
            await app.Ipc(main, "send_social", "pc01");
            // While maintenance lasts, both send_social and show_social_window show the dialog
            // again instead of opening the window.
            await Dialog(app, 2);
            await app.Answer("Yes");
            await app.Ipc(main, "show_social_window", "");
            await Dialog(app, 3);
            Assert.False(await app.IsOpen("/Social/Index"));

            await app.Ipc(main, "show_relese_note", "");
            await app.Window("/ReleaseNotes/Index");
            await app.Ipc(main, "send_content", "c1");
            await app.Ipc(main, "send_news", "n1");
            // Only the https link may reach open-external; the file URL must not be opened.
            await app.Ipc(main, "browser_open", "file:///etc/passwd");
            await app.Ipc(main, "browser_open", "https://example.com/x");
            Assert.Equal("c1", (string)(await app.WaitIpc("send_content"))["args"][0]);
            Assert.Equal("n1", (string)(await app.WaitIpc("send_content_news"))["args"][0]);
            await app.WaitEvent(e => (string)e["type"] == "open-external", "open-external");
            // The whole list is checked, so an open-external for the file URL, besides the https
            // one, would fail the test.
            Assert.Equal(new[] { "https://example.com/x" }, (await app.Events()).Where(e => (string)e["type"] == "open-external").Select(e => LauncherApp.Url(e)));
        }

        [Fact]
        public async Task SocialNeedsChatTermsFirst()
        {
            await using var app = await LauncherApp.StartAsync();
            // Account 1002 goes through an auth-code step before home loads.
            await app.SignIn("1002");
            await app.WaitIpc("show_authcode_confirm");
            await app.Ipc(await app.Window("/Login/Index"), "check_authcode", "246810");
            await app.WaitIpc("init_complete");
            // This account has not accepted the chat terms, so the terms page opens in place of
            // the social window.
            await app.Ipc(await app.Window("/Home/Index"), "show_social_window", "");
            await app.Window("/Social/Terms");
            Assert.False(await app.IsOpen("/Social/Index"));
        }
    }
}
