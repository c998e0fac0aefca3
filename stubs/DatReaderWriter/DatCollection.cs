// Stand-in for the DatReaderWriter library, which no registry here serves.
// It opens no files: the source directory is only reported, and every database starts empty in memory.
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using DatReaderWriter.Enums;
using DatReaderWriter.Lib.Attributes;
using DatReaderWriter.Lib.IO;

namespace DatReaderWriter;

/// <summary>The portal, cell, high-res and language databases of one source directory.</summary>
public sealed class DatCollection : IDatReaderWriter
{
    private readonly DatDatabase _portal = new(DatFileType.Portal);
    private readonly DatDatabase _cell = new(DatFileType.Cell);
    private readonly DatDatabase _highRes = new(DatFileType.Portal);
    private readonly DatDatabase _language = new(DatFileType.Local);
    private readonly DatDatabase[] _databases;

    public DatCollection(string sourceDirectory)
    {
        SourceDirectory = sourceDirectory;
        // Portal comes before high-res, so a portal-typed object is looked up in portal first.
        _databases = [_portal, _highRes, _cell, _language];
        CellRegions = new(new Dictionary<uint, IDatDatabase> { [0] = _cell });
    }

    public string SourceDirectory { get; }
    public IDatDatabase Portal => _portal;
    public IDatDatabase Cell => _cell;
    public ReadOnlyDictionary<uint, IDatDatabase> CellRegions { get; }
    public IDatDatabase HighRes => _highRes;
    public IDatDatabase Language => _language;
    public IDatDatabase Local => _language;
    public ReadOnlyDictionary<uint, uint> RegionFileMap => ReadOnlyDictionary<uint, uint>.Empty;
    public int PortalIteration => _portal.Iteration;
    public int CellIteration => _cell.Iteration;
    public int HighResIteration => _highRes.Iteration;
    public int LanguageIteration => _language.Iteration;

    private IEnumerable<DatDatabase> DatabasesFor<T>()
    {
        var fileType = typeof(T).GetCustomAttribute<DBObjTypeAttribute>()?.DatFileType;
        return _databases.Where(database => database.FileType == fileType);
    }

    [return: MaybeNull]
    public T Get<T>(uint fileId) where T : IDBObj => TryGet<T>(fileId, out var value) ? value : default;

    public bool TryGet<T>(uint fileId, [MaybeNullWhen(false)] out T value) where T : IDBObj
    {
        foreach (var database in DatabasesFor<T>())
        {
            if (database.TryGet(fileId, out value))
                return true;
        }

        value = default;
        return false;
    }

    public IEnumerable<uint> GetAllIdsOfType<T>() where T : IDBObj
        => DatabasesFor<T>().SelectMany(database => database.GetAllIdsOfType<T>()).Distinct();

    public bool TryGetFileBytes(uint regionId, uint fileId, ref byte[] bytes, out int bytesRead)
        => _cell.TryGetFileBytes(fileId, ref bytes, out bytesRead);

    public IEnumerable<IDatReaderWriter.IdResolution> ResolveId(uint id)
        => _databases.Where(database => database.Contains(id))
            .Select(database => new IDatReaderWriter.IdResolution(database, database.TypeFromId(id)));

    /// <summary>Saves into the first database of the object's file type (portal before high-res).</summary>
    public bool TrySave<T>(T obj, int iteration = 0) where T : IDBObj
        => DatabasesFor<T>().FirstOrDefault()?.TrySave(obj, iteration) ?? false;

    public bool TrySave<T>(uint regionId, T obj, int iteration = 0) where T : IDBObj
        => _cell.TrySave(obj, iteration);

    public void Dispose() { }
}
