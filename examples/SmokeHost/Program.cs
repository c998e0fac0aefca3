using AcDream.Examples;
using AcDream.Plugin.Abstractions;
using AcDream.Plugins.Smoke;

// Does the client's part for the smoke plug-in: the names given spawn, the first half before Enable
// and the rest after it.
var plugin = new SmokePlugin();
var host = new ReplayingPluginHost(Console.Out);
plugin.Initialize(host);
int half = args.Length / 2;
foreach (var name in args[..half])
    host.Spawn(name);
plugin.Enable();
foreach (var name in args[half..])
    host.Spawn(name);
plugin.Disable();

namespace AcDream.Examples
{
    /// <summary>
    /// A plug-in host whose log writes lines to a writer and whose EntitySpawned subscription first
    /// delivers the entities that have already spawned.
    /// </summary>
    public sealed class ReplayingPluginHost(TextWriter log) : IPluginHost, IPluginLog, IPluginEvents
    {
        private readonly List<WorldEntitySnapshot> _spawned = [];
        private Action<WorldEntitySnapshot>? _entitySpawned;

        public IPluginLog Log => this;
        public IPluginEvents Events => this;

        public event Action<WorldEntitySnapshot> EntitySpawned
        {
            add
            {
                _entitySpawned += value;
                foreach (var entity in _spawned)
                    value(entity);
            }
            remove => _entitySpawned -= value;
        }

        public void Info(string message) => log.WriteLine(message);

        /// <summary>Spawns an entity under the next id, counting from 1.</summary>
        public void Spawn(string name)
        {
            var entity = new WorldEntitySnapshot((uint)_spawned.Count + 1, name);
            _spawned.Add(entity);
            _entitySpawned?.Invoke(entity);
        }
    }
}
