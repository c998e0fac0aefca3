using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AcDream.Content.Overlay;

/// <summary>
/// A runtime overlay on top of an immutable base DAT collection.
///
/// Each database keeps its files under its own subdirectory of
/// <see cref="Directory"/>, one file per id, with a marker file for each
/// deleted id. Iterations are recorded in an index file.
/// </summary>
public sealed class DatOverlayStore : IDisposable
{
    /// <summary>
    /// An id's content is a .bin file and its deletion is an empty .purged file. Write and Purge
    /// each clear the other one's entry for that id.
    /// </summary>
    private const string PurgedExtension = ".purged";
    private const string FileExtension = ".bin";

    private static readonly JsonSerializerOptions IndexOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
    };

    /// <summary>
    /// _gate guards the id sets and the index. Content bytes are written outside it; the move into
    /// place, the marker and the deletes run under it, so a set changes together with its files.
    /// </summary>
    private readonly object _gate = new();
    private readonly Dictionary<DatOverlayDatabase, HashSet<uint>> _files = new();
    private readonly Dictionary<DatOverlayDatabase, HashSet<uint>> _purged = new();
    private IndexDocument _index;

    public DatOverlayStore(string directory)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(directory);
        Directory = Path.GetFullPath(directory);
        foreach (var database in Enum.GetValues<DatOverlayDatabase>())
        {
            // Every enum value gets a set here, so the indexers below never miss a key.
            _files[database] = [];
            _purged[database] = [];
        }

        _index = LoadIndex();
        ScanFiles();
    }

    public string Directory { get; }
    private string IndexPath => Path.Combine(Directory, "index.json");

    // --- Queries ----------------------------------------------------------

    public uint GetIteration(DatOverlayDatabase database)
    {
        // A database with no recorded iteration reports 0.
        lock (_gate)
            return _index.Iterations.TryGetValue(database, out var iteration) ? iteration : 0;
    }

    public int FileCount(DatOverlayDatabase database)
    {
        lock (_gate)
            return _files[database].Count;
    }

    public int PurgedCount(DatOverlayDatabase database)
    {
        lock (_gate)
            return _purged[database].Count;
    }

    public bool IsPurged(DatOverlayDatabase database, uint fileId)
    {
        lock (_gate)
            return _purged[database].Contains(fileId);
    }

    /// <summary>True when the overlay holds the file itself (not only as a deletion).</summary>
    public bool Contains(DatOverlayDatabase database, uint fileId)
    {
        lock (_gate)
            return _files[database].Contains(fileId);
    }

    /// <summary>
    /// File ids overlaying <paramref name="database"/>, for a loader that must
    /// consider them alongside its base collection's own ids.
    /// </summary>
    public IReadOnlyCollection<uint> FileIds(DatOverlayDatabase database)
    {
        // Returns a copy, so the caller can enumerate it while writes go on.
        lock (_gate)
            return [.. _files[database]];
    }

    /// <summary>False when the overlay does not hold the file or it cannot be read.</summary>
    public bool TryGetFileBytes(DatOverlayDatabase database, uint fileId, out byte[] bytes)
    {
        string path;
        lock (_gate)
        {
            // Only the path is taken under the lock. A concurrent Purge can delete the file before
            // the read, and the IOException catch turns that into false.
            if (!_files[database].Contains(fileId))
            {
                bytes = [];
                return false;
            }

            path = FilePath(database, fileId);
        }

        try
        {
            bytes = File.ReadAllBytes(path);
            return true;
        }
        catch (IOException)
        {
            bytes = [];
            return false;
        }
    }

    // --- Writes -----------------------------------------------------------

    /// <summary>
    /// Writes a file under its own id, replacing any live value and clearing
    /// any deletion marker.
    /// </summary>
    public void Write(DatOverlayDatabase database, uint fileId, ReadOnlySpan<byte> bytes)
    {
        var path = FilePath(database, fileId);
        System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path)!);

        // A partially written file must never be observable under its real name,
        // so the bytes land under a temporary name and move into place as one step.
        var temp = path + ".tmp";
        // FileShare.None keeps anything else from opening the temp file while it is being written.
        using (var stream = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
            stream.Write(bytes);

        // The id joins _files only after the move, so a reader never finds an id whose file is not
        // yet in place, and a concurrent Purge cannot delete the file before the id joins.
        lock (_gate)
        {
            File.Move(temp, path, overwrite: true);
            _files[database].Add(fileId);
            // The marker path swaps the extension, e.g. 0000ABCD.bin becomes 0000ABCD.purged.
            if (_purged[database].Remove(fileId))
                TryDelete(path[..^FileExtension.Length] + PurgedExtension);
        }
    }

    /// <summary>Deletes a file, hiding whatever the base collection holds at that id.</summary>
    public void Purge(DatOverlayDatabase database, uint fileId)
    {
        var path = FilePath(database, fileId);
        System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path)!);

        lock (_gate)
        {
            // The marker is empty. Its name alone records the deletion.
            File.WriteAllBytes(path[..^FileExtension.Length] + PurgedExtension, []);
            _purged[database].Add(fileId);
            // A purge supersedes any overlay content at the same id. Keeping it in
            // _files would keep serving the deleted bytes while the purge marker
            // also exists.
            if (_files[database].Remove(fileId))
                TryDelete(path);
        }
    }

    /// <summary>Records the iteration for one database.</summary>
    public void SetIteration(DatOverlayDatabase database, uint iteration)
    {
        lock (_gate)
        {
            // Only iterations are persisted in the index. File and purge state are rebuilt by
            // ScanFiles from file names.
            _index.Iterations[database] = iteration;
            SaveIndexLocked();
        }
    }

    /// <summary>
    /// A summary of each database's iteration plus its file and purge counts, so
    /// a partially applied change is detected even when the iteration itself is
    /// unchanged.
    /// </summary>
    public string Fingerprint()
    {
        lock (_gate)
        {
            // Each part reads name=iteration/files/purges, e.g. =3/12/1 for iteration 3, twelve
            // files and one deletion. Parts follow enum order.
            return string.Join(';', Enum.GetValues<DatOverlayDatabase>()
                .Select(database => string.Create(CultureInfo.InvariantCulture,
                    $"{database}={GetIterationLocked(database)}/{_files[database].Count}/{_purged[database].Count}")));
        }
    }

    public void Dispose()
    {
    }

    // --- Implementation ---------------------------------------------------

    private uint GetIterationLocked(DatOverlayDatabase database)
        => _index.Iterations.TryGetValue(database, out var iteration) ? iteration : 0;

    /// <summary>
    /// Ids become eight upper-case hex digits, e.g. 0x1A becomes 0000001A.bin, placed under the
    /// lower-cased database name.
    /// </summary>
    private string FilePath(DatOverlayDatabase database, uint fileId)
        => Path.Combine(Directory, database.ToString().ToLowerInvariant(),
            fileId.ToString("X8", CultureInfo.InvariantCulture) + FileExtension);

    /// <summary>
    /// Rebuilds both id sets from the directory, so the overlay survives a process
    /// restart without an index entry per file. A file is taken at its name, not
    /// its bytes.
    /// </summary>
    private void ScanFiles()
    {
        foreach (var database in Enum.GetValues<DatOverlayDatabase>())
        {
            var directory = Path.Combine(Directory, database.ToString().ToLowerInvariant());
            if (!System.IO.Directory.Exists(directory))
                continue;

            foreach (var path in System.IO.Directory.EnumerateFiles(directory))
            {
                var name = Path.GetFileName(path);
                var purged = name.EndsWith(PurgedExtension, StringComparison.OrdinalIgnoreCase);
                // Any other file, including a .tmp left by an interrupted Write, is ignored.
                if (!purged && !name.EndsWith(FileExtension, StringComparison.OrdinalIgnoreCase))
                    continue;

                var stem = Path.GetFileNameWithoutExtension(name);
                // A stem that is not exactly eight characters, or not hex, is skipped.
                if (stem.Length == 8 && uint.TryParse(stem, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var fileId))
                    (purged ? _purged : _files)[database].Add(fileId);
            }
        }
    }

    private IndexDocument LoadIndex()
    {
        if (!File.Exists(IndexPath))
            return new IndexDocument();

        try
        {
            // A JSON literal null deserializes to null and is replaced by an empty index.
            return JsonSerializer.Deserialize<IndexDocument>(File.ReadAllText(IndexPath), IndexOptions)
                   ?? new IndexDocument();
        }
        catch (Exception ex) when (ex is JsonException or IOException)
        {
            // An unreadable index degrades to an empty one rather than failing.
            return new IndexDocument();
        }
    }

    private void SaveIndexLocked()
    {
        System.IO.Directory.CreateDirectory(Directory);
        // The index is written to a temp file and then moved over the real one, so the real file
        // is never seen half written.
        var temp = IndexPath + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(_index, IndexOptions));
        File.Move(temp, IndexPath, overwrite: true);
    }

    /// <summary>
    /// Only IOException is swallowed. Other exceptions, such as access denied, still propagate.
    /// </summary>
    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (IOException)
        {
        }
    }

    private sealed class IndexDocument
    {
        public int Version { get; set; } = 1;
        public Dictionary<DatOverlayDatabase, uint> Iterations { get; set; } = new();
    }
}
