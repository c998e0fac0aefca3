// Stand-in for the DatReaderWriter library, which no registry here serves.
// It reads no DAT file format: a database's files are kept in memory.
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using DatReaderWriter.Enums;
using DatReaderWriter.Lib.Attributes;
using DatReaderWriter.Lib.IO;

namespace DatReaderWriter;

/// <summary>One database: its files' encoded bytes by id, and its iteration.</summary>
public sealed class DatDatabase(DatFileType fileType) : IDatDatabase
{
    private static readonly DBObjTypeAttribute[] ObjectTypes = typeof(DatDatabase).Assembly.GetTypes()
        .Select(type => type.GetCustomAttribute<DBObjTypeAttribute>())
        .OfType<DBObjTypeAttribute>()
        .ToArray();

    private readonly Dictionary<uint, byte[]> _files = new();

    public DatFileType FileType { get; } = fileType;
    public DatDatabase Db => this;
    public int Iteration { get; set; }

    /// <summary>The object type whose id range holds the id among this file type's types, else None.</summary>
    public DBObjType TypeFromId(uint id)
        => ObjectTypes.FirstOrDefault(type => type.DatFileType == FileType && id >= type.FirstId && id <= type.LastId)
               ?.DBObjType ?? DBObjType.None;

    public bool Contains(uint fileId) => _files.ContainsKey(fileId);

    public IEnumerable<uint> GetAllIdsOfType<T>() where T : IDBObj
    {
        var expected = typeof(T).GetCustomAttribute<DBObjTypeAttribute>()?.DBObjType ?? DBObjType.None;
        return _files.Keys.Where(id => TypeFromId(id) == expected).ToList();
    }

    public bool TryGetFileBytes(uint fileId, [MaybeNullWhen(false)] out byte[] value)
        => _files.TryGetValue(fileId, out value);

    public bool TryGetFileBytes(uint fileId, ref byte[] bytes, out int bytesRead)
    {
        if (!_files.TryGetValue(fileId, out var stored))
        {
            bytesRead = 0;
            return false;
        }

        if (bytes.Length < stored.Length)
            bytes = new byte[stored.Length];
        stored.CopyTo(bytes, 0);
        bytesRead = stored.Length;
        return true;
    }

    public bool TryGet<T>(uint fileId, [MaybeNullWhen(false)] out T value) where T : IDBObj
    {
        if (!_files.TryGetValue(fileId, out var bytes))
        {
            value = default;
            return false;
        }

        value = Activator.CreateInstance<T>();
        value.Unpack(bytes);
        return true;
    }

    /// <summary>Encodes the object under its id; the stand-in keeps no iteration per file.</summary>
    public bool TrySave<T>(T obj, int iteration = 0) where T : IDBObj
    {
        _files[obj.Id] = obj.Pack();
        return true;
    }

    public void Dispose() { }
}
