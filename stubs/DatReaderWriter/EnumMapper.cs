// Stand-in for the DatReaderWriter library, which no registry here serves.
using DatReaderWriter.Enums;
using DatReaderWriter.Lib.Attributes;
using DatReaderWriter.Lib.IO;

namespace DatReaderWriter.DBObjs;

/// <summary>Maps numbers to names, on top of an optional base mapper (0 for none).</summary>
[DBObjType(DatFileType.Portal, DBObjType.EnumMapper, 0x22000000, 0x22FFFFFF)]
public sealed class EnumMapper : IDBObj
{
    public DBObjType DBObjType => DBObjType.EnumMapper;
    public uint Id { get; set; }
    public uint BaseEnumMap { get; set; }
    public Dictionary<uint, DatString> IdToStringMap { get; set; } = new();

    public byte[] Pack()
    {
        using var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(Id);
            writer.Write(BaseEnumMap);
            writer.Write(IdToStringMap.Count);
            foreach (var (id, value) in IdToStringMap)
            {
                writer.Write(id);
                writer.Write(value.Value);
            }
        }

        return stream.ToArray();
    }

    public void Unpack(byte[] bytes)
    {
        using var reader = new BinaryReader(new MemoryStream(bytes));
        Id = reader.ReadUInt32();
        BaseEnumMap = reader.ReadUInt32();
        IdToStringMap = new();
        for (int count = reader.ReadInt32(); count > 0; count--)
            IdToStringMap[reader.ReadUInt32()] = new DatString(reader.ReadString());
    }
}

public sealed record DatString(string Value);
