// Stand-in for the DatReaderWriter library, which no registry here serves.
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using DatReaderWriter.Enums;
using DatReaderWriter.Lib.IO;

namespace DatReaderWriter;

/// <summary>Reads and writes objects across the portal, cell, high-res and language databases.</summary>
public interface IDatReaderWriter : IDisposable
{
    string SourceDirectory { get; }
    IDatDatabase Portal { get; }
    IDatDatabase Cell { get; }
    ReadOnlyDictionary<uint, IDatDatabase> CellRegions { get; }
    IDatDatabase HighRes { get; }
    IDatDatabase Language { get; }
    IDatDatabase Local { get; }
    ReadOnlyDictionary<uint, uint> RegionFileMap { get; }
    int PortalIteration { get; }
    int CellIteration { get; }
    int HighResIteration { get; }
    int LanguageIteration { get; }

    [return: MaybeNull]
    T Get<T>(uint fileId) where T : IDBObj;
    bool TryGet<T>(uint fileId, [MaybeNullWhen(false)] out T value) where T : IDBObj;
    IEnumerable<uint> GetAllIdsOfType<T>() where T : IDBObj;
    bool TryGetFileBytes(uint regionId, uint fileId, ref byte[] bytes, out int bytesRead);
    IEnumerable<IdResolution> ResolveId(uint id);
    bool TrySave<T>(T obj, int iteration = 0) where T : IDBObj;
    bool TrySave<T>(uint regionId, T obj, int iteration = 0) where T : IDBObj;

    /// <summary>A database that holds an id, and the object type the id has there.</summary>
    public record IdResolution(IDatDatabase Database, DBObjType Type);
}
