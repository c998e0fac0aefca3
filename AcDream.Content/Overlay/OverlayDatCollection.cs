/*
 * Layers a DatOverlayStore over a base dat collection by wrapping each of its portal, cell,
 * high-res and language databases in an OverlayDatDatabase. Typed reads are routed by the
 * DatFileType on the object type's DBObjTypeAttribute, and portal types fall back from portal to
 * high-res. Id resolution merges overlay hits with the base collection's answers, mapping base
 * databases onto their wrappers so purges and replaced bytes stay visible. Writes are refused,
 * since the store is the write path. Disposal releases both the store and the base collection.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Reflection;
using AcDream.Core.Content;
using DatReaderWriter;
using DatReaderWriter.Enums;
using DatReaderWriter.Lib.Attributes;
using DatReaderWriter.Lib.IO;

namespace AcDream.Content.Overlay;

public sealed class OverlayDatCollection : IDatReaderWriter, IDisposable, IDatObjectSource
{
    /// <summary>
    /// Caches the reflected file type once per object type; a type without the attribute maps to
    /// default(DatFileType) and is then served by the base collection.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, DatFileType> FileTypes = new();

    private readonly IDatReaderWriter _inner;
    private readonly OverlayDatDatabase _portal;
    private readonly OverlayDatDatabase _cell;
    private readonly OverlayDatDatabase _highRes;
    private readonly OverlayDatDatabase _language;
    private readonly ReadOnlyDictionary<uint, IDatDatabase> _cellRegions;
    private bool _disposed;

    public OverlayDatCollection(IDatReaderWriter inner, DatOverlayStore overlay)
    {
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        Overlay = overlay ?? throw new ArgumentNullException(nameof(overlay));
        _portal = new OverlayDatDatabase(inner.Portal, overlay, DatOverlayDatabase.Portal);
        _cell = new OverlayDatDatabase(inner.Cell, overlay, DatOverlayDatabase.Cell);
        _highRes = new OverlayDatDatabase(inner.HighRes, overlay, DatOverlayDatabase.HighRes);
        _language = new OverlayDatDatabase(inner.Language, overlay, DatOverlayDatabase.Language);
        // Only region key 0 is present, and it maps to the overlaid cell database.
        _cellRegions = new ReadOnlyDictionary<uint, IDatDatabase>(new Dictionary<uint, IDatDatabase>
        {
            [0] = _cell,
        });
    }

    public DatOverlayStore Overlay { get; }
    public string SourceDirectory => _inner.SourceDirectory;
    /// <summary>
    /// Totals the four wrappers' caches with CacheStats addition; each wrapper keeps its own cache.
    /// </summary>
    public CacheStats OverlayCacheStats =>
        _portal.OverlayCacheStats + _cell.OverlayCacheStats + _highRes.OverlayCacheStats + _language.OverlayCacheStats;
    public IDatDatabase Portal => _portal;
    public IDatDatabase Cell => _cell;
    public ReadOnlyDictionary<uint, IDatDatabase> CellRegions => _cellRegions;
    public IDatDatabase HighRes => _highRes;
    public IDatDatabase Language => _language;
    /// <summary>
    /// Local is the same wrapper object as Language, not a second database.
    /// </summary>
    public IDatDatabase Local => _language;
    public ReadOnlyDictionary<uint, uint> RegionFileMap => _inner.RegionFileMap;
    /// <summary>
    /// Each iteration comes from a wrapper, which reports the overlay's iteration only when it is
    /// higher than the base one.
    /// </summary>
    public int PortalIteration => _portal.Iteration;
    public int CellIteration => _cell.Iteration;
    public int HighResIteration => _highRes.Iteration;
    public int LanguageIteration => _language.Iteration;

    [return: System.Diagnostics.CodeAnalysis.MaybeNull]
    public T Get<T>(uint fileId) where T : IDBObj
    {
        // A missed lookup yields default, which is null for reference types.
        return TryGet<T>(fileId, out var value) ? value : default;
    }

    public bool TryGet<T>(uint fileId, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out T value) where T : IDBObj
    {
        switch (FileTypeOf<T>())
        {
            case DatFileType.Cell:
                return _cell.TryGet(fileId, out value);
            case DatFileType.Portal:
                // The || short-circuits, so high-res is read only when portal misses; on a double
                // miss, value holds the high-res call's default.
                return _portal.TryGet(fileId, out value) || _highRes.TryGet(fileId, out value);
            case DatFileType.Local:
                return _language.TryGet(fileId, out value);
            default:
                // Types outside the three routed file types read straight from the base collection
                // with no overlay.
                return _inner.TryGet(fileId, out value);
        }
    }

    public IEnumerable<uint> GetAllIdsOfType<T>() where T : IDBObj
    {
        return FileTypeOf<T>() switch
        {
            DatFileType.Cell => _cell.GetAllIdsOfType<T>(),
            DatFileType.Portal => _portal.GetAllIdsOfType<T>().Concat(_highRes.GetAllIdsOfType<T>()).Distinct(),
            DatFileType.Local => _language.GetAllIdsOfType<T>(),
            _ => _inner.GetAllIdsOfType<T>(),
        };
    }

    public bool TryGetFileBytes(uint regionId, uint fileId, ref byte[] bytes, out int bytesRead)
    {
        // regionId is not used; every request reads the overlaid cell database.
        return _cell.TryGetFileBytes(fileId, ref bytes, out bytesRead);
    }

    public IEnumerable<IDatReaderWriter.IdResolution> ResolveId(uint id)
    {
        var results = new List<IDatReaderWriter.IdResolution>();

        // Adds a resolution only when the overlay holds a file for this id in that database and
        // the base dat's TypeFromId classifies it.
        void Check(OverlayDatDatabase database, DatOverlayDatabase kind)
        {
            if (!Overlay.Contains(kind, id))
            {
                return;
            }

            var type = database.Db.TypeFromId(id);
            if (type != DBObjType.None)
            {
                results.Add(new IDatReaderWriter.IdResolution(database, type));
            }
        }

        // This order sets the order of results and decides which entry survives the per-type
        // dedupe below.
        Check(_highRes, DatOverlayDatabase.HighRes);
        Check(_portal, DatOverlayDatabase.Portal);
        Check(_language, DatOverlayDatabase.Language);
        Check(_cell, DatOverlayDatabase.Cell);
        foreach (var resolution in _inner.ResolveId(id))
        {
            // Swapping in the wrapper means a caller reading through the resolution sees overlay
            // bytes and purges.
            var mapped = resolution with { Database = Wrap(resolution.Database) };
            // An id the overlay purged from that database stays hidden.
            if (mapped.Database is OverlayDatDatabase overlaid && overlaid.IsPurged(id))
            {
                continue;
            }

            // A base answer is dropped when a result of the same Type already exists, for example
            // one the overlay reported for portal.
            if (!results.Any(existing => existing.Type == mapped.Type))
            {
                results.Add(mapped);
            }
        }

        return results;
    }

    private IDatDatabase Wrap(IDatDatabase inner)
    {
        // Compared by reference, so only the exact base database objects are swapped; anything
        // else passes through unchanged.
        if (ReferenceEquals(inner, _inner.Portal)) return _portal;
        if (ReferenceEquals(inner, _inner.HighRes)) return _highRes;
        if (ReferenceEquals(inner, _inner.Language)) return _language;
        if (ReferenceEquals(inner, _inner.Cell)) return _cell;
        return inner;
    }

    private static DatFileType FileTypeOf<T>() where T : IDBObj
    {
        return FileTypes.GetOrAdd(
            typeof(T),
            static type => type.GetCustomAttribute<DBObjTypeAttribute>()?.DatFileType ?? default);
    }

    public bool TrySave<T>(T obj, int iteration = 0) where T : IDBObj
    {
        throw new NotSupportedException("Overlay collections are written through DatOverlayStore.");
    }

    public bool TrySave<T>(uint regionId, T obj, int iteration = 0) where T : IDBObj
    {
        throw new NotSupportedException("Overlay collections are written through DatOverlayStore.");
    }

    public void Dispose()
    {
        // A second call returns early, so the store and base collection are disposed once.
        if (_disposed) return;
        _disposed = true;
        // The overlay store is disposed before the base collection.
        Overlay.Dispose();
        _inner.Dispose();
    }
}
