/*
 * Keeps the host given at initialization, then while enabled counts spawned entities through a
 * handler on the host's spawn event and logs that count on enable and disable.
 */
using AcDream.Plugin.Abstractions;

namespace AcDream.Plugins.Smoke;

/// <summary>
/// Minimal plugin used for smoke testing. Logs Initialize / Enable / Disable
/// and counts entities seen.
/// </summary>
public sealed class SmokePlugin : IAcDreamPlugin
{
    private IPluginHost? _host;
    private int _entitiesSeen;

    public void Initialize(IPluginHost host)
    {
        _host = host;
        _host.Log.Info("smoke plugin initialized");
    }

    public void Enable()
    {
        _host?.Log.Info("smoke plugin enabled");

        // Without a prior Initialize there is no host, so nothing is subscribed.
        if (_host is null)
            return;

        _host.Events.EntitySpawned += OnEntitySpawned;
        _host.Log.Info($"smoke plugin sees {_entitiesSeen} entities (replay count at subscribe)");
    }

    public void Disable()
    {
        if (_host is not null)
            _host.Events.EntitySpawned -= OnEntitySpawned;

        _host?.Log.Info($"smoke plugin disabled (saw {_entitiesSeen} entities total)");
    }

    private void OnEntitySpawned(WorldEntitySnapshot snapshot)
    {
        // Never reset, so the count carries over across enable and disable cycles.
        _entitiesSeen++;
    }
}
