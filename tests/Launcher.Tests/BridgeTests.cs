/*
 * Runs the launcher end to end against its bridge service, with no mocks inside the app. Each test
 * starts a fresh app and signs user 1001 in to the home window. It then mixes IPC requests sent
 * from windows with pushes posted to the bridge stub through Push. Outcomes are read from dialog
 * pages, recorded events, the user's settings file and the bridge's reported state. The helpers
 * Dialog, Reply, Arg, Content and Quits come from ContentTests by static import, and they only
 * match events recorded after the action they wrap.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static Launcher.Tests.ContentTests;

namespace Launcher.Tests
{
    /// <summary>
    /// The bridge service over its pipe: requests, pushes (CONTRACTS.md section 6), a stopped service.
    /// </summary>
    public class BridgeTests
    {
        [Fact]
        public async Task RequestsAreAnsweredPushesArriveAndAStoppedServiceTimesOut()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            // The push carries a message key as its text, and the launcher shows the matching
            // failure text in an alert. The options request that follows shows that request and
            // reply still work while that alert is being handled.
            Assert.Contains("The content could not be started.", await Dialog(app, () => Push(app, "Message", "e_content_operetion_error_FailedPlay")));
            var options = Arg(await Reply(app, "update_content_options", () => app.Ipc(main, "get_content_options", "pc01")));
            Assert.Equal("Sky Harbor", (string)options["options"]["content_name"]);

            // stopped while the alert is open (the lost push connection is then not told): the next request times out
            var sc = new ProcessStartInfo("bash", Path.Combine(LauncherApp.Root, "stubs", "bin", "sc") + " stop BridgeService");
            // The stub sc script gets this app's bridge.pid path through BRIDGE_PID, so it stops
            // the bridge belonging to this test. WaitForExit makes the stop finish before the
            // delay and the answer that follow.
            sc.Environment["BRIDGE_PID"] = Path.Combine(app.Dir, "bridge.pid");
            Process.Start(sc).WaitForExit();
            await Task.Delay(500);
            await app.Answer("Yes");
            // The next request is only sent once no dialog is open, so the lost-connection alert
            // it causes is a fresh dialog.
            await LauncherApp.Until(async () => !await app.IsOpen("/Dialog/Index"), "alert closed");
            Assert.Contains("The connection to the background service was lost.", await Dialog(app, () => app.Ipc(main, "get_content_options", "pc01")));
            // That alert also closes the home window.
            Assert.False(await app.IsOpen("/Home/Index"));
        }

        [Fact]
        public async Task PushesUpdateSettingsFoldersCommandsAndTheTray()
        {
            await using var app = await LauncherApp.StartAsync();
            var main = await app.SignInHome("1001");
            // The totals notification for pc01 must come after an options refresh for pc01. The
            // assertion checks this by comparing the two events' sequence numbers.
            var notified = await Reply(app, "update_total_settings", () => Push(app, "NotifyUpdateTotalSetting", Json(new { cuid = "pc01" })));
            Assert.Contains(await app.Events(), e => (string)e["channel"] == "update_content_options" && (int)e["seq"] < (int)notified["seq"] && Arg(e)["cuid"].ToString() == "pc01");

            // the install folder name the bridge gives is the one checked
            await Push(app, "SetInstallDirectory", Json(new { cuid = "pc01", install_dir_name = "Other" }));
            // Creating games/Other beforehand makes the install check fail on the pushed folder
            // name, which proves it replaced the default name.
            Directory.CreateDirectory(Path.Combine(app.Dir, "games", "Other"));
            await app.Ipc(main, "open_install_window", "pc01");
            var win = await app.Window("/Install/Index?cuid=pc01");
            Assert.Contains("The folder Other already exists", await Dialog(app, () => app.Ipc(win, "install_start", Json(new { cuid = "pc01", install_dir = Path.Combine(app.Dir, "games") }))));
            await app.Answer("Yes");
            await app.Close(win);

            await Push(app, "UpdateLastAllToastTime", Json(new { NoticeToastDateTime = "2030-01-02T03:04:05" }));
            var settings = Path.Combine(app.Dir, "config", "Ocean", "Launcher", "1001.json");
            // The settings file is written some time after the push, so the check polls rather
            // than reading once.
            await LauncherApp.Until(() => Task.FromResult(File.ReadAllText(settings).Contains("\"notice_toast_date\": \"2030-01-02T03:04:05\"")), "toast time");

            // commands without a script: confirm; OK hands the stored sign-in code on, No refreshes the options
            Assert.Contains("not found", await Dialog(app, () => app.Ipc(main, "content_login_instruction", "pc01")));
            await app.Answer("Yes");
            // With no install script, the error push shows a failure confirm. The Yes answer on
            // the next line makes the bridge try to start the content again.
            Assert.Contains("The installation command failed.", await Dialog(app, () => Push(app, "InstallCommandError", Json(new { cuid = "pc01" }))));
            // the bridge then tries to start it again (not installed: the alert again)
            Assert.Contains("not found", await Dialog(app, () => app.Answer("Yes")));
            await app.Answer("Yes");
            // After that retry the bridge marks pc01's install command as done.
            Assert.True((bool)(await Content(app, "pc01"))["install_command_done"]);
            Assert.Contains("The uninstallation command failed.", await Dialog(app, () => Push(app, "UnInstallCommandError", Json(new { cuid = "pc01" }))));
            // Answering Cancel to the uninstall failure confirm makes the launcher send an options
            // update for pc01.
            Assert.Equal("pc01", (string)Arg(await Reply(app, "update_content_options", () => app.Answer("Cancel")))["cuid"]);

            // An empty message is enough for this push; the root window closes and a tray
            // notification is raised.
            await Push(app, "PlayCompletedClose", "");
            await LauncherApp.Until(async () => !await app.IsOpen("/Home/Index"), "root window closed");
            Assert.Contains("stays in the task tray", (string)(await app.WaitEvent(e => (string)e["type"] == "notification", "toast"))["options"]["body"]);
            // The force-update push uses its message as the dialog text, and answering it makes
            // the app quit.
            Assert.Contains("updated: pc01", await Dialog(app, () => Push(app, "ForceUpdateFinish", "updated: pc01")));
            await app.Answer("Yes");
            await Quits(app);
            // The bridge records the quit as its last action.
            Assert.Equal("Quit", (string)(await app.BridgeState())["last_action"]);
        }

        [Fact]
        public async Task MaintenancePushClosesTheWindowsAndShowsTheNotice()
        {
            await using var app = await LauncherApp.StartAsync();
            await app.SignInHome("1001");
            // Both the title and the message of the maintenance push appear in the notice, and the
            // home window is already closed when it shows.
            var text = await Dialog(app, () => Push(app, "Maintenance", Json(new { Title = "Down", Message = "Back at noon" })));
            Assert.Contains("Down", text);
            Assert.Contains("Back at noon", text);
            Assert.False(await app.IsOpen("/Home/Index"));
            await app.Answer("Yes");
            await Quits(app);
        }

        /// <summary>
        /// Posts an action and a message string to the bridge stub's /push endpoint. Structured
        /// payloads are therefore serialized with Json first.
        /// </summary>
        private static Task Push(LauncherApp app, string action, string message) => app.Post(app.BridgeUrl + "/push", new { action, message });
    }
}
