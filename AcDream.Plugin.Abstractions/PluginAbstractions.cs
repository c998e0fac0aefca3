namespace AcDream.Plugin.Abstractions;

/// <summary>A plug-in that the client's plug-in host loads, initializes, enables and disables.</summary>
public interface IAcDreamPlugin
{
    void Initialize(IPluginHost host);
    void Enable();
    void Disable();
}

/// <summary>What the host hands a plug-in.</summary>
public interface IPluginHost
{
    IPluginLog Log { get; }
    IPluginEvents Events { get; }
}

public interface IPluginLog
{
    void Info(string message);
}

public interface IPluginEvents
{
    event Action<WorldEntitySnapshot> EntitySpawned;
}

/// <summary>A spawned entity as a plug-in sees it.</summary>
public sealed record WorldEntitySnapshot(uint Id, string Name);
