using DatReaderWriter;
using DatReaderWriter.DBObjs;

namespace AcDream.Content;

/// <summary>
/// Resolves a creature's client-side display name from the seeded retail
/// <see cref="EnumMapper"/>.
/// </summary>
public sealed class CreatureDisplayNameResolver
{
    /// <summary>The creature-type mapper.</summary>
    public const uint MapperDid = 0x2200000E;
    private readonly IReadOnlyDictionary<uint, string> _names;

    public CreatureDisplayNameResolver(IReadOnlyDictionary<uint, string> names)
        => _names = names ?? throw new ArgumentNullException(nameof(names));

    /// <summary>
    /// Reads the mapper and any base mappers, preserving derived values over
    /// base values. Returns an empty resolver when the optional table is
    /// absent.
    /// </summary>
    public static CreatureDisplayNameResolver Load(IDatReaderWriter dats)
    {
        ArgumentNullException.ThrowIfNull(dats);

        var names = new Dictionary<uint, string>();
        var seen = new HashSet<uint>();
        uint mapperId = MapperDid;

        // The seen set stops a cycle of base mappers from looping forever. A zero base id ends the
        // chain.
        while (mapperId != 0 && seen.Add(mapperId))
        {
            var mapper = dats.Get<EnumMapper>(mapperId);
            // A missing mapper ends the walk and keeps whatever names were gathered, possibly
            // none.
            if (mapper is null) break;

            foreach (var (id, stored) in mapper.IdToStringMap)
            {
                // Mapper values store spaces as underscores.
                names.TryAdd(id, stored.Value.Replace('_', ' '));
            }

            mapperId = mapper.BaseEnumMap;
        }

        return new CreatureDisplayNameResolver(names);
    }

    /// <summary>
    /// Resolve a creature type. Non-positive and unknown types return an
    /// empty string so callers can retain their deterministic fallback.
    /// </summary>
    public string Resolve(int creatureType)
        => creatureType > 0 && _names.TryGetValue((uint)creatureType, out var name) ? name : string.Empty;

    public static CreatureDisplayNameResolver Empty { get; } =
        new(new Dictionary<uint, string>());
}
