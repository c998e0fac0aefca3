/*
 * Wraps one base dat database so reads consult a DatOverlayStore first. Ids purged in the overlay
 * read as missing, overlay bytes replace base bytes, and other ids fall through to the base
 * database. Typed reads decode the chosen bytes into a new object and keep it in a bounded cache
 * checked against those bytes. Id listing and the iteration number merge overlay and base in the
 * same way, and writes are refused.
 */
using DatReaderWriter;
using DatReaderWriter.Lib.IO;

namespace AcDream.Content.Overlay;

public sealed class OverlayDatDatabase : IDatDatabase, IDisposable
{
    private readonly IDatDatabase _inner;
    private readonly DatOverlayStore _overlay;
    private readonly DatOverlayDatabase _kind;
    /// <summary>
    /// Each wrapper builds its own cache, so the four databases in a collection never share
    /// entries.
    /// </summary>
    private readonly BoundedDatObjectCache _cache = new(256, 64L * 1024 * 1024, null);
    /// <summary>
    /// Serializes cache lookup, decode and insert for this database.
    /// </summary>
    private readonly object _decodeLock = new();

    public OverlayDatDatabase(IDatDatabase inner, DatOverlayStore overlay, DatOverlayDatabase kind)
    {
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        _overlay = overlay ?? throw new ArgumentNullException(nameof(overlay));
        _kind = kind;
    }

    public DatDatabase Db => _inner.Db;
    /// <summary>
    /// Overlay wins only when it is positive and above the base iteration clamped at 0: overlay 5
    /// and base 3 give 5, overlay 0 gives the base value. The checked cast throws OverflowException
    /// above int.MaxValue.
    /// </summary>
    public int Iteration => _overlay.GetIteration(_kind) is var overlayIteration and > 0 && overlayIteration > (uint)Math.Max(0, _inner.Iteration)
        ? checked((int)overlayIteration)
        : _inner.Iteration;
    public CacheStats OverlayCacheStats => _cache.Stats;

    public IEnumerable<uint> GetAllIdsOfType<T>() where T : IDBObj
    {
        var baseIds = _inner.GetAllIdsOfType<T>();
        // With no overlay files and no purges, the base ids are returned unchanged.
        if (_overlay.FileCount(_kind) == 0 && !HasPurges())
        {
            return baseIds;
        }

        // The expected type is read from a throwaway instance of T, so T needs a parameterless
        // constructor.
        var expected = CreateInstance<T>().DBObjType;
        var result = new HashSet<uint>(baseIds.Where(id => !_overlay.IsPurged(_kind, id)));
        foreach (var id in _overlay.FileIds(_kind))
        {
            // An overlay id counts only when the base dat classifies it as T's type; the set
            // absorbs ids present in both.
            if (_inner.Db.TypeFromId(id) == expected)
            {
                result.Add(id);
            }
        }

        return result;
    }

    public bool TryGetFileBytes(uint fileId, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out byte[] value)
    {
        // The purge check comes before the overlay lookup, so a purged id reads as missing even if
        // overlay bytes exist for it.
        if (_overlay.IsPurged(_kind, fileId))
        {
            value = null;
            return false;
        }

        if (_overlay.TryGetFileBytes(_kind, fileId, out var overlayBytes))
        {
            value = overlayBytes;
            return true;
        }

        return _inner.TryGetFileBytes(fileId, out value);
    }

    public bool TryGetFileBytes(uint fileId, ref byte[] bytes, out int bytesRead)
    {
        if (_overlay.IsPurged(_kind, fileId))
        {
            bytesRead = 0;
            return false;
        }

        if (_overlay.TryGetFileBytes(_kind, fileId, out var overlayBytes))
        {
            // The caller's buffer is reused when large enough, so it may be longer than the data;
            // bytesRead gives the valid length.
            if (bytes.Length < overlayBytes.Length)
            {
                bytes = new byte[overlayBytes.Length];
            }

            overlayBytes.CopyTo(bytes, 0);
            bytesRead = overlayBytes.Length;
            return true;
        }

        return _inner.TryGetFileBytes(fileId, ref bytes, out bytesRead);
    }

    public bool TryGet<T>(uint fileId, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out T value) where T : IDBObj
    {
        // TryGetFileBytes hides purged ids and lets overlay bytes win over base bytes.
        if (!TryGetFileBytes(fileId, out var bytes))
        {
            value = default;
            return false;
        }

        lock (_decodeLock)
        {
            // The cache serves an entry only for the bytes it was decoded from, so a file that
            // DatOverlayStore.Write replaced is decoded again.
            if (_cache.TryGet(fileId, bytes, out value))
            {
                return true;
            }

            // Each miss decodes into a new instance, which is then cached against these exact
            // bytes.
            value = CreateInstance<T>();
            value.Unpack(bytes);
            _cache.Add(fileId, bytes, value);
            return true;
        }
    }

    public bool TrySave<T>(T obj, int iteration = 0) where T : IDBObj
    {
        throw new NotSupportedException("Overlay databases are written through DatOverlayStore.");
    }

    private bool HasPurges() => _overlay.PurgedCount(_kind) > 0;
    internal bool IsPurged(uint fileId) => _overlay.IsPurged(_kind, fileId);
    private static T CreateInstance<T>() where T : IDBObj
        => (T)(Activator.CreateInstance(typeof(T)) ?? throw new InvalidOperationException($"{typeof(T).Name} has no parameterless constructor."));
    /// <summary>
    /// Does nothing: the inner database and the overlay store are disposed by OverlayDatCollection.
    /// </summary>
    public void Dispose() { }
}

/// <summary>
/// Names the database section of the overlay store that a wrapper reads, purges and versions.
/// </summary>
public enum DatOverlayDatabase
{
    Portal,
    Cell,
    Language,
    HighRes,
}
