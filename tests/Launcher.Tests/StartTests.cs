/*
 * Checks a cold start: Init is the first page loaded, a sign-in window follows, the launcher logs
 * a successful service start through the sc script, and the bridge reports a listener.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Launcher.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task StartOpensInitThenLoginAndStartsTheServiceThroughSc()
        {
            await using var app = await LauncherApp.StartAsync();
            // WaitEvent scans from the first event, so this is the very first page loaded.
            var first = await app.WaitEvent(e => (string)e["type"] == "loaded", "first page");
            Assert.Contains("/Init/Index", LauncherApp.Url(first));
            await app.Window("/signin");
            await LauncherApp.Until(() => Task.FromResult(app.Logged().Contains("[service_start] success=True")), "service start log");
            await LauncherApp.Until(async () => (int)(await app.BridgeState())["listeners"] > 0, "the launcher listening on the bridge");
        }
    }
}
