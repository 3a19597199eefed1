/*
 * Covers content work end to end: browsing tabs and options, installing into a chosen folder,
 * resuming an interrupted install, updating and playing. It also covers two content sign-in flows,
 * pausing, uninstalling, shortcuts, file checks, moving a content's folder, the support page,
 * cache deletion and operation errors. Each test starts its own app, signs in as 1001 and sends
 * IPC from a window. It then checks replies, dialog pages, files under the app directory, and the
 * state that the bridge and API stubs report. The helpers at the end are shared with BridgeTests.
 * They take the current highest event sequence number before acting and then match only later
 * events, so each action must be run inside the helper rather than awaited before it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// Contents: browse, install, update, play, content sign-in, manage (CONTRACTS.md section 11, jobs 6-16).
    /// </summary>
    public class ContentTests
    {
        [Fact]
        public async Task BrowseSendsTabThemeOptionsAndStateUnlessPaused()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            // The tab URL is the API's game page with the background page URL escaped into its
            // query. Font colour comes from the default theme.
            var tab = Arg(await Reply(app, "update_content_tab", () => app.Ipc(main, "get_content_tabs", "pc01")));
            Assert.Equal(app.ApiUrl + "/page/pc01/game?background=" + Uri.EscapeDataString(app.ApiUrl + "/page/pc01/background"), (string)tab["content_tab"]["tabs"][0]["url"]);
            Assert.Equal("#ffffff", (string)tab["content_tab"]["font_color"]);
            await Reply(app, "setting_change_result", () => app.Ipc(main, "bs_change_setting", Json(new { target_name = "themes", cuid = "pc01", target_value = Json(new { BackgroundUrl = "http://x/bg", FontColor = "#111111", BackgroundColor = "#222222" }) })));
            tab = Arg(await Reply(app, "update_content_tab", () => app.Ipc(main, "get_content_tabs", "pc01")));
            Assert.EndsWith("?background=http%3A%2F%2Fx%2Fbg", (string)tab["content_tab"]["tabs"][0]["url"]);
            Assert.Equal("#111111", (string)tab["content_tab"]["font_color"]);
            Assert.Equal("#222222", (string)tab["content_tab"]["background_color"]);
            var options = Arg(await Reply(app, "update_content_options", () => app.Ipc(main, "get_content_options", "pc01")));
            // The default install folder name is the content name without its space.
            Assert.Equal("SkyHarbor", (string)options["options"]["install_dir_name"]);

            // a dialog pauses the polling: no state until it is closed
            await Dialog(app, () => app.Ipc(main, "download_cache_delete", ""));
            var seq = await Seq(app);
            await app.Ipc(main, "bs_get_content_state", "pc01");
            await Task.Delay(1000);
            // No state event may be recorded after the sequence number taken before the request,
            // even after a full second.
            Assert.DoesNotContain(await app.Events(), e => (int)e["seq"] > seq && (string)e["channel"] == "update_content_state");
            await app.Answer("Cancel");
            // Waits for the dialog to close so the state request below is not paused again.
            await LauncherApp.Until(async () => !await app.IsOpen("/Dialog/Index"), "dialog closed");
            // A content that is not installed reports state 0.
            Assert.Equal(0, (int)Arg(await Reply(app, "update_content_state", () => app.Ipc(main, "bs_get_content_state", "pc01")))["content_state"]);
        }

        [Fact]
        public async Task InstallPicksAFolderConfirmsAndCreatesTheContentFolder()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            var dir = Path.Combine(app.Dir, "games");
            await app.Ipc(main, "open_install_window", "pc01");
            var win = await app.Window("/Install/Index?cuid=pc01");
            // The install window's URL is taken from the window list and fetched over HTTP. Its
            // HTML is decoded so the content name and the default folder can be matched as plain
            // text.
            var page = WebUtility.HtmlDecode(await app.Http.GetStringAsync((string)(await app.Windows()).First(x => (int)x["id"] == win)["url"]));
            Assert.Contains("<h3>Sky Harbor</h3>", page);
            Assert.Contains(Path.Combine(app.Dir, "OceanGames"), page);
            // the folder's free space
            var reply = Arg(await Reply(app, "select-directory-reply", () => app.Ipc(win, "get_display_volume", app.Dir)));
            Assert.Equal(app.Dir, (string)reply["directory"]);
            Assert.False(string.IsNullOrEmpty((string)reply["drive_volume"]));
            // The picker's answer is set before select_directory opens the picker, and the reply
            // then carries that folder.
            await app.AnswerFolderPicker(dir);
            Assert.Equal(dir, (string)Arg(await Reply(app, "select-directory-reply", () => app.Ipc(win, "select_directory", "")))["directory"]);
            // cancelled picker: no reply, the page keeps its folder
            var seq = await Seq(app);
            await app.Ipc(win, "select_directory", dir);
            // The picker opens but is left unanswered, and after half a second no directory reply
            // has been sent.
            await app.WaitEvent(e => (int)e["seq"] > seq && (string)e["type"] == "open-dialog", "folder picker");
            await Task.Delay(500);
            Assert.DoesNotContain(await app.Events(), e => (int)e["seq"] > seq && (string)e["channel"] == "select-directory-reply");

            Assert.Contains("Install Sky Harbor?", await Dialog(app, () => app.Ipc(win, "install_start", Json(new { cuid = "pc01", install_dir = dir }))));
            // Confirming the install sends content_install_start to the home window, not to the
            // install window, with is_waiting set.
            var start = await Reply(app, "content_install_start", () => app.Answer("Yes"));
            Assert.Equal(main, (int)start["window"]);
            Assert.True((bool)Arg(start)["is_waiting"]);
            await LauncherApp.Until(async () => !await app.IsOpen("/Install/Index"), "install window closed");
            // The content's start.sh appears under the chosen folder, in a subfolder named after
            // the install folder name. The extra argument gives this wait longer than the default.
            await LauncherApp.Until(() => Task.FromResult(File.Exists(Path.Combine(dir, "SkyHarbor", "start.sh"))), "content folder", 10);
            await LauncherApp.Until(async () => (bool)(await Content(app, "pc01"))["installed"], "installed");
            var tab = Arg(await Reply(app, "update_content_tab", () => app.Ipc(main, "get_content_tabs", "pc01")));
            // Once installed, the tab URL switches to the installed scene.
            Assert.Contains("scene=installed", (string)tab["content_tab"]["tabs"][0]["url"]);

            // the folder exists now: an alert, no install
            await app.Ipc(main, "open_install_window", "pc01");
            win = await app.Window("/Install/Index?cuid=pc01");
            // A second install into the same folder is refused with an alert because the content's
            // subfolder now exists.
            Assert.Contains("The folder SkyHarbor already exists", await Dialog(app, () => app.Ipc(win, "install_start", Json(new { cuid = "pc01", install_dir = dir }))));
        }

        [Fact]
        public async Task InterruptedInstallResumesOnOkElseOpensTheInstallWindow()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            var dir = Path.Combine(app.Dir, "interrupt");
            await Install(app, main, "pc01", dir, false);
            // Install is started without waiting for it to finish; the bridge then reports it as
            // interrupted.
            await LauncherApp.Until(async () => (bool)(await Content(app, "pc01"))["interrupted"], "interrupted install");
            Assert.Contains("interrupted installation", await Dialog(app, () => app.Ipc(main, "open_install_window", "pc01")));
            // Cancel on the resume question opens the install window instead, which is closed
            // here. The second attempt answers Yes and resumes without any install window.
            await app.Answer("Cancel");
            await app.Close(await app.Window("/Install/Index?cuid=pc01"));
            await Dialog(app, () => app.Ipc(main, "open_install_window", "pc01"));
            await app.Answer("Yes");
            await LauncherApp.Until(async () => (bool)(await Content(app, "pc01"))["installed"], "resumed install", 10);
            Assert.True(File.Exists(Path.Combine(dir, "SkyHarbor", "start.sh")));
            Assert.False(await app.IsOpen("/Install/Index"));
        }

        [Fact]
        public async Task UpdateShowsWaitingAndUpdatesTheContent()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            await Install(app, main, "pc01", Path.Combine(app.Dir, "games"));
            var start = Arg(await Reply(app, "content_update_start", () => app.Ipc(main, "bs_content_update", "pc01")));
            // The update reply reports state 2 with a waiting caption. The bridge then moves
            // through Updating back to None.
            Assert.Equal(2, (int)start["content_state"]);
            Assert.Equal("Waiting to download", (string)start["caption"]);
            await LauncherApp.Until(async () => (string)(await Content(app, "pc01"))["content_state"] == "Updating", "updating");
            await LauncherApp.Until(async () => (string)(await Content(app, "pc01"))["content_state"] == "None", "updated");
        }

        [Fact]
        public async Task PlayStoresTheDefaultStartsTheScriptAndLeavesOnlyTheTray()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            var dir = await Install(app, main, "pc01", Path.Combine(app.Dir, "games"));
            // Playing runs the content's script, which writes a started file. The home window
            // closes and only the tray notification remains.
            await app.Ipc(main, "bs_content_play", Json(new { cuid = "pc01", from_shortcut = true }));
            await LauncherApp.Until(() => Task.FromResult(File.Exists(Path.Combine(dir, "SkyHarbor", "started"))), "script started");
            await LauncherApp.Until(async () => !await app.IsOpen("/Home/Index"), "root window closed");
            var toast = await app.WaitEvent(e => (string)e["type"] == "notification", "toast");
            Assert.Contains("stays in the task tray", (string)toast["options"]["body"]);
            // Playing also stores pc01 as the user's default content, and the execute log keeps
            // the from_shortcut flag.
            Assert.Contains("\"default_content\": \"pc01\"", File.ReadAllText(Path.Combine(app.Dir, "config", "Ocean", "Launcher", "1001.json")));
            Assert.Contains(Logs(await app.ApiState(), "execute"), l => (string)l["content_unique_id"] == "pc01" && (bool)l["from_shortcut"]);
            // No quit event is expected: the app keeps running in the tray.
            Assert.DoesNotContain(await app.Events(), e => (string)e["type"] == "quit");
        }

        [Fact]
        public async Task BrowserPlayLogsAndOpensTheExecuteUrl()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            await app.Ipc(main, "browser_title_play", "web01");
            // A browser title is not run locally; the launcher opens the API's play page
            // externally and logs an execute request.
            Assert.Equal(app.ApiUrl + "/page/web01/play", LauncherApp.Url(await app.WaitEvent(e => (string)e["type"] == "open-external", "open-external")));
            await LauncherApp.Until(async () => Logs(await app.ApiState(), "execute").Any(l => (string)l["content_unique_id"] == "web01"), "execute log");
        }

        [Fact]
        public async Task ContentSignInSsoHandsTheServerCodeToTheBridge()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            // Signing in to an unknown content fails its request and shows an alert, which is
            // closed before the real flow starts.
            Assert.Contains("The request failed", await Dialog(app, () => app.Ipc(main, "content_login_instruction", "none")));
            await app.Answer("Yes");
            var dir = await Install(app, main, "pc01", Path.Combine(app.Dir, "games"));
            await app.Ipc(main, "content_login_instruction", "pc01");
            await LauncherApp.Until(async () => (string)(await Content(app, "pc01"))["code"] != null, "code handed on");
            var codes = (await app.ApiState())["content_codes"].AsArray();
            // The code handed to the bridge is the single code the API issued. Sign-in then logs
            // the request and starts the content.
            Assert.Equal((string)codes.Single()["code"], (string)(await Content(app, "pc01"))["code"]);
            await LauncherApp.Until(async () => Logs(await app.ApiState(), "content/login").Any(l => (string)l["content_unique_id"] == "pc01"), "login log");
            await LauncherApp.Until(() => Task.FromResult(File.Exists(Path.Combine(dir, "SkyHarbor", "started"))), "content started");
        }

        [Fact]
        public async Task ContentSignInV2AsksForTermsThenSignsInThroughItsWindow()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            var dir = await Install(app, main, "pc02", Path.Combine(app.Dir, "games"));
            await app.Ipc(main, "content_login_instruction", "pc02");
            // pc02 asks for its terms first. Agreeing through the terms window's setting change
            // lets the sign-in continue.
            var terms = await app.Window("/Terms/Content?cuid=pc02");
            await Reply(app, "setting_change_result", () => app.Ipc(terms, "bs_change_setting", Json(new { target_name = "terms_agree", cuid = "pc02", target_value = "true" })));

            // the redirect reached before signing in: the window closes, nothing handed on
            var inner = await ContentLoginWindow(app, main, "pc02");
            await app.Navigate(inner, app.ApiUrl + "/content/signin/done");
            await LauncherApp.Until(async () => !await app.IsOpen("/ContentLogin/Index"), "window closed");
            Assert.Null((string)(await Content(app, "pc02"))["code"]);

            inner = await ContentLoginWindow(app, main, "pc02");
            var url = (string)(await app.Windows()).First(x => (int)x["id"] == inner)["url"];
            // The sign-in token is read from the inner window's own URL and submitted. Doing so
            // issues the code that the bridge receives.
            await app.Navigate(inner, app.ApiUrl + "/content/signin/submit?token=" + System.Web.HttpUtility.ParseQueryString(new Uri(url).Query).Get("token"));
            await LauncherApp.Until(async () => !await app.IsOpen("/ContentLogin/Index"), "window closed");
            Assert.Equal((string)(await app.ApiState())["content_codes"][0]["code"], (string)(await Content(app, "pc02"))["code"]);
            Assert.Contains(Logs(await app.ApiState(), "content/login"), l => (string)l["content_unique_id"] == "pc02");
            // pc02 needs its install command first (InstallCommandError with a script: run, then started)
            await LauncherApp.Until(() => Task.FromResult(File.Exists(Path.Combine(dir, "DeepForest", "started"))), "content started", 10);
            Assert.True(File.Exists(Path.Combine(dir, "DeepForest", "install_command_done")));
        }

        [Fact]
        public async Task ContentSignInInMaintenanceShowsTheMaintenanceDialog()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            // The API stub's maintenance switch makes the sign-in for that content show the
            // maintenance notice instead.
            await app.Post(app.ApiUrl + "/stub/api-maintenance", new { on = true, cuid = "pc01" });
            Assert.Contains("Sky Harbor is under maintenance", await Dialog(app, () => app.Ipc(main, "content_login_instruction", "pc01")));
            await app.Answer("Yes");
            await app.Post(app.ApiUrl + "/stub/api-maintenance", new { on = true, cuid = "pc02" });
            // Terms for pc02 are agreed from the home window up front, so its sign-in goes
            // straight to the ContentLogin window.
            await app.Ipc(main, "bs_change_setting", Json(new { target_name = "terms_agree", cuid = "pc02", target_value = "true" }));
            var seq = await Seq(app);
            Assert.Contains("Deep Forest is under maintenance", await Dialog(app, () => app.Ipc(main, "content_login_instruction", "pc02")));
            // empty access URL: the ContentLogin window (the first one opened) closed, its page a 400
            var window = (int)(await app.Events()).First(e => (int)e["seq"] > seq && (string)e["type"] == "window-created")["window"];
            await app.WaitEvent(e => (string)e["type"] == "closed" && (int)e["window"] == window, "ContentLogin window closed");
            await app.Answer("Yes");
            // The launcher's local origin is taken from the home page URL, so the ContentLogin
            // page can be requested directly and must answer 400.
            var home = new Uri(LauncherApp.Url(await app.WaitEvent(e => LauncherApp.Url(e).Contains("/Home/Index"), "home"))).GetLeftPart(UriPartial.Authority);
            Assert.Equal(HttpStatusCode.BadRequest, (await app.Http.GetAsync(home + "/ContentLogin/Index?cuid=pc02")).StatusCode);
            // No content code was issued during either maintenance sign-in.
            Assert.Empty((await app.ApiState())["content_codes"].AsArray());
        }

        [Fact]
        public async Task PauseConfirmsThenShowsCancellingAndStopsTheOperation()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            await Install(app, main, "pc01", Path.Combine(app.Dir, "games"), false);
            Assert.Contains("Stop installing Sky Harbor?", await Dialog(app, () => app.Ipc(main, "send_content_change_pause_install", "pc01")));
            // Confirming the pause sends content_update_start with is_canceling and state 3, and
            // the install then ends as interrupted rather than installed.
            var cancelling = Arg(await Reply(app, "content_update_start", () => app.Answer("Yes")));
            Assert.True((bool)cancelling["is_canceling"]);
            Assert.Equal(3, (int)cancelling["content_state"]);
            await LauncherApp.Until(async () => (bool)(await Content(app, "pc01"))["interrupted"], "install stopped");
            Assert.False((bool)(await Content(app, "pc01"))["installed"]);

            // Each pause channel has its own confirm text and state: update 4, preparing to
            // uninstall 5, check 6, move 7.
            foreach (var (channel, text, state) in new[] { ("update", "Stop updating", 4), ("preparing_uninstall", "Stop preparing to uninstall", 5), ("check", "Stop checking", 6), ("relocate", "Stop moving", 7) })
            {
                Assert.Contains(text + " Sky Harbor?", await Dialog(app, () => app.Ipc(main, "send_content_change_pause_" + channel, "pc01")));
                Assert.Equal(state, (int)Arg(await Reply(app, "content_update_start", () => app.Answer("Yes")))["content_state"]);
            }
            var seq = await Seq(app);
            await Dialog(app, () => app.Ipc(main, "send_content_change_pause_check", "pc01"));
            await app.Answer("Cancel");
            // Cancel on a pause confirm sends nothing. Uninstalling cannot be paused and only
            // shows an alert, so no content_update_start follows.
            Assert.Contains("cannot be stopped", await Dialog(app, () => app.Ipc(main, "send_content_change_pause_uninstalling", "pc01")));
            Assert.DoesNotContain(await app.Events(), e => (int)e["seq"] > seq && (string)e["channel"] == "content_update_start");
        }

        [Fact]
        public async Task UninstallConfirmsRunsTheCommandAndReportsEitherWay()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            var dir = await Install(app, main, "pc02", Path.Combine(app.Dir, "games"));
            Assert.Contains("Uninstall Deep Forest?", await Dialog(app, () => app.Ipc(main, "send_content_uninstall", "pc02")));
            // Cancel on the uninstall confirm reports the dialog's setting change with isSuccess
            // false. Yes reports true and sends content_uninstall_start for pc02.
            var result = Arg(await Reply(app, "setting_change_result", () => app.Answer("Cancel")));
            Assert.Equal("content_uninstall_start_dialog", (string)result["target_name"]);
            Assert.False((bool)result["isSuccess"]);
            await Dialog(app, () => app.Ipc(main, "send_content_uninstall", "pc02"));
            Assert.True((bool)Arg(await Reply(app, "setting_change_result", () => app.Answer("Yes")))["isSuccess"]);
            Assert.Equal("pc02", (string)(await app.WaitIpc("content_uninstall_start"))["args"][0]);
            // pc02's uninstall command runs (UnInstallCommandError with a script), then the bridge uninstalls
            await LauncherApp.Until(() => Task.FromResult(!Directory.Exists(Path.Combine(dir, "DeepForest"))), "uninstalled", 10);
            Assert.False((bool)(await Content(app, "pc02"))["installed"]);
        }

        [Fact]
        public async Task CheckAndShortcutsAskThenSendTheRequest()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            await Install(app, main, "pc01", Path.Combine(app.Dir, "games"));
            Assert.Contains("Create the shortcuts of Sky Harbor?", await Dialog(app, () => app.Ipc(main, "send_create_shortcuts", "pc01")));
            await app.Answer("Yes");
            // Confirming shortcuts makes the bridge mark them, and confirming the check moves the
            // content into the Checking state.
            await LauncherApp.Until(async () => (bool)(await Content(app, "pc01"))["shortcut"], "shortcuts");
            Assert.Contains("Check the files of Sky Harbor?", await Dialog(app, () => app.Ipc(main, "send_content_check", "pc01")));
            await app.Answer("Yes");
            await LauncherApp.Until(async () => (string)(await Content(app, "pc01"))["content_state"] == "Checking", "checking");
        }

        [Fact]
        public async Task MoveFolderPicksChecksAndRelocates()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            var from = await Install(app, main, "pc01", Path.Combine(app.Dir, "a"));
            var to = Path.Combine(app.Dir, "b");
            var taken = Path.Combine(app.Dir, "c");
            Directory.CreateDirectory(Path.Combine(taken, "SkyHarbor"));
            // The move dialog shows the current folder. Change opens the picker, and the picked
            // folder is sent back to the dialog window on directory_change_result.
            Assert.Contains(from, await Dialog(app, () => app.Ipc(main, "content_select_directory", "pc01")));
            await app.AnswerFolderPicker(to);
            var change = await Reply(app, "directory_change_result", () => app.Answer("Change"));
            Assert.Equal(to, (string)change["args"][0]);
            Assert.Equal(await app.Window("/Dialog/Index"), (int)change["window"]);
            // the same folder: nothing sent
            var seq = await Seq(app);
            // Choosing the folder the content is already in sends no setting change.
            await app.Answer("Yes", from);
            Assert.Contains(from, await Dialog(app, () => app.Ipc(main, "content_select_directory", "pc01")));
            Assert.DoesNotContain(await app.Events(), e => (int)e["seq"] > seq && (string)e["channel"] == "setting_change_result");
            // A target that already holds the content's subfolder is refused with an alert.
            Assert.Contains("The folder SkyHarbor already exists", await Dialog(app, () => app.Answer("Yes", taken)));
            await app.Answer("Yes");
            await Dialog(app, () => app.Ipc(main, "content_select_directory", "pc01"));
            // A free target reports an install_location change, and the bridge moves the files
            // there.
            var result = Arg(await Reply(app, "setting_change_result", () => app.Answer("Yes", to)));
            Assert.Equal("install_location", (string)result["target_name"]);
            Assert.Equal(to, (string)(await Content(app, "pc01"))["install_location"]);
            Assert.True(File.Exists(Path.Combine(to, "SkyHarbor", "start.sh")));
        }

        [Fact]
        public async Task SupportPageCacheDeleteAndOperationErrors()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            await app.Ipc(main, "send_support_page", "pc01");
            // The support page is opened externally from the API's page for the content.
            Assert.Equal(app.ApiUrl + "/page/pc01/support", LauncherApp.Url(await app.WaitEvent(e => (string)e["type"] == "open-external", "open-external")));
            // The cache folder is created first, so its removal shows that the delete ran.
            var cache = Directory.CreateDirectory(Path.Combine(app.Dir, "cache")).FullName;
            Assert.Contains("Delete the download cache?", await Dialog(app, () => app.Ipc(main, "download_cache_delete", "")));
            await app.Answer("Yes");
            await LauncherApp.Until(() => Task.FromResult(!Directory.Exists(cache)), "cache deleted");

            foreach (var (code, text) in new[] { ("PlayNotFound", "not found"), ("FailedRequest", "The request failed"), ("FailedPlay", "could not be started") })
            {
                // Each error code maps to its alert text, and each alert is closed before the next
                // code.
                Assert.Contains(text, await Dialog(app, () => app.Ipc(main, "contents_operetion_error", Json(new { errorCode = code }))));
                await app.Answer("Yes");
            }
            var seq = await Seq(app);
            await app.Ipc(main, "contents_operetion_error", Json(new { errorCode = "None" }));
            await Task.Delay(1000);
            // The code None opens no window at all within a second.
            Assert.DoesNotContain(await app.Events(), e => (int)e["seq"] > seq && (string)e["type"] == "window-created");
        }

        /// <summary>
        /// Installs through the Install window; waits for the end unless told not to.
        /// </summary>
        private static async Task<string> Install(LauncherApp app, int main, string cuid, string dir, bool wait = true)
        {
            // Opens the install window for the content, confirms the install into dir and polls
            // the bridge. Returns dir so callers can build paths under it.
            await app.Ipc(main, "open_install_window", cuid);
            var win = await app.Window("/Install/Index?cuid=" + cuid);
            await Dialog(app, () => app.Ipc(win, "install_start", Json(new { cuid, install_dir = dir })));
            await app.Answer("Yes");
            // Content returns null until the bridge knows the content, so the pattern fails and
            // polling goes on. With wait set, polling also goes on until the content is installed.
            await LauncherApp.Until(async () => await Content(app, cuid) is JsonNode c && (!wait || (bool)c["installed"]), "install", 10);
            return dir;
        }

        /// <summary>
        /// Starts the content sign-in and returns its inner window.
        /// </summary>
        private static async Task<int> ContentLoginWindow(LauncherApp app, int main, string cuid)
        {
            // Waits first for the outer ContentLogin window and then for the sign-in page carrying
            // a token, returning the latter's window id.
            await app.Ipc(main, "content_login_instruction", cuid);
            await app.Window("/ContentLogin/Index?cuid=" + cuid);
            return await app.Window("/content/signin?token=");
        }

        /// <summary>
        /// IPC arguments travel as strings, so objects are serialized to JSON text.
        /// </summary>
        internal static string Json(object o) => JsonSerializer.Serialize(o);

        /// <summary>
        /// Parses the first IPC argument, which holds JSON text.
        /// </summary>
        internal static JsonNode Arg(JsonNode ipc) => JsonNode.Parse((string)ipc["args"][0]);

        /// <summary>
        /// Reads the bridge's record for one content, indexed by its id.
        /// </summary>
        internal static async Task<JsonNode> Content(LauncherApp app, string cuid) => (await app.BridgeState())["contents"][cuid];

        /// <summary>
        /// Keeps API log entries whose api name contains the given text and returns their request
        /// bodies. The match is a substring, so a part such as content/login matches any api name
        /// containing it.
        /// </summary>
        internal static JsonNode[] Logs(JsonNode api, string part) => api["logs"].AsArray().Where(l => ((string)l["api"]).Contains(part)).Select(l => l["request"]).ToArray();

        /// <summary>
        /// Highest recorded sequence number, or 0 when there are no events yet.
        /// </summary>
        internal static async Task<int> Seq(LauncherApp app) => (await app.Events()).Select(e => (int)e["seq"]).DefaultIfEmpty().Max();

        /// <summary>
        /// The app quits: the host records it, then ends with the launcher.
        /// </summary>
        internal static Task Quits(LauncherApp app) => LauncherApp.Until(async () =>
        {
            try
            {
                // A recorded quit event counts as quitting.
                return (await app.Events()).Any(e => (string)e["type"] == "quit");
            }
            catch (System.Net.Http.HttpRequestException)
            {
                // The host stops answering once the launcher has ended, which also counts as
                // quitting.
                return true;
            }
        }, "quit");

        /// <summary>
        /// Does something, then the first IPC on the channel after it.
        /// </summary>
        internal static async Task<JsonNode> Reply(LauncherApp app, string channel, Func<Task> act)
        {
            // The sequence number is taken before the action, so replies recorded by earlier steps
            // are never matched.
            var seq = await Seq(app);
            await act();
            return await app.WaitIpc(channel, e => (int)e["seq"] > seq);
        }

        /// <summary>
        /// Does something, then the text of the dialog it opens.
        /// </summary>
        internal static async Task<string> Dialog(LauncherApp app, Func<Task> act)
        {
            var seq = await Seq(app);
            await act();
            // Only a dialog page loaded after the action counts, so an older dialog's page is
            // never returned.
            var page = await app.WaitEvent(e => (int)e["seq"] > seq && (string)e["type"] == "loaded" && LauncherApp.Url(e).Contains("/Dialog/Index"), "dialog");
            // The dialog page is fetched and HTML-decoded so its text can be matched plainly.
            return WebUtility.HtmlDecode(await app.Http.GetStringAsync(LauncherApp.Url(page)));
        }
    }
}
