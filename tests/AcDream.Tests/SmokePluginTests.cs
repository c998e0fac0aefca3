/*
 * Drives SmokePlugin through a ReplayingPluginHost and compares the lines the plugin logs. The two
 * spawns made before Enable are replayed when the plugin subscribes.
 */
using AcDream.Examples;
using AcDream.Plugins.Smoke;

namespace AcDream.Tests;

public class SmokePluginTests
{
    [Fact]
    public void Lifecycle_LogsAndCountsReplayedAndLaterSpawns_NotThoseAfterDisable()
    {
        var log = new StringWriter();
        var host = new ReplayingPluginHost(log);
        var plugin = new SmokePlugin();

        plugin.Initialize(host);
        host.Spawn("Drudge");
        host.Spawn("Mosswart");
        plugin.Enable();
        // Spawned after Enable, this is counted live and brings the total to 3.
        host.Spawn("Olthoi");
        plugin.Disable();
        // Spawned after Disable, this is not counted, so the total stays 3.
        host.Spawn("Banderling");
        // A second Disable logs the same line again with the same total.
        plugin.Disable();

        Assert.Equal(
            [
                "smoke plugin initialized",
                "smoke plugin enabled",
                "smoke plugin sees 2 entities (replay count at subscribe)",
                "smoke plugin disabled (saw 3 entities total)",
                "smoke plugin disabled (saw 3 entities total)",
            ],
            log.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }
}
