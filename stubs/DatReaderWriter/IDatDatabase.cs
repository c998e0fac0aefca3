// Stand-in for the DatReaderWriter library, which no registry here serves.
using System.Diagnostics.CodeAnalysis;
using DatReaderWriter.Lib.IO;

namespace DatReaderWriter;

/// <summary>One database of files by id.</summary>
public interface IDatDatabase : IDisposable
{
    DatDatabase Db { get; }
    int Iteration { get; }
    IEnumerable<uint> GetAllIdsOfType<T>() where T : IDBObj;
    bool TryGetFileBytes(uint fileId, [MaybeNullWhen(false)] out byte[] value);
    bool TryGetFileBytes(uint fileId, ref byte[] bytes, out int bytesRead);
    bool TryGet<T>(uint fileId, [MaybeNullWhen(false)] out T value) where T : IDBObj;
    bool TrySave<T>(T obj, int iteration = 0) where T : IDBObj;
}
