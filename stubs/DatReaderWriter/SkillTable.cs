// Stand-in for the DatReaderWriter library, which no registry here serves.
using DatReaderWriter.Enums;
using DatReaderWriter.Lib.Attributes;
using DatReaderWriter.Lib.IO;

namespace DatReaderWriter.DBObjs;

/// <summary>Each skill's lowest advancement class and its score formula.</summary>
[DBObjType(DatFileType.Portal, DBObjType.SkillTable, 0x0E000004, 0x0E000004)]
public sealed class SkillTable : IDBObj
{
    public DBObjType DBObjType => DBObjType.SkillTable;
    public uint Id { get; set; }
    public Dictionary<SkillId, SkillBase> Skills { get; set; } = new();

    public byte[] Pack()
    {
        using var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(Id);
            writer.Write(Skills.Count);
            foreach (var (id, skill) in Skills)
            {
                writer.Write((uint)id);
                writer.Write(skill.MinLevel);
                writer.Write(skill.Formula.Attribute1);
                writer.Write(skill.Formula.Attribute2);
                writer.Write(skill.Formula.Divisor);
            }
        }

        return stream.ToArray();
    }

    public void Unpack(byte[] bytes)
    {
        using var reader = new BinaryReader(new MemoryStream(bytes));
        Id = reader.ReadUInt32();
        Skills = new();
        for (int count = reader.ReadInt32(); count > 0; count--)
        {
            Skills[(SkillId)reader.ReadUInt32()] = new SkillBase
            {
                MinLevel = reader.ReadUInt32(),
                Formula = new SkillFormula(reader.ReadUInt32(), reader.ReadUInt32(), reader.ReadUInt32()),
            };
        }
    }
}

public sealed class SkillBase
{
    /// <summary>The lowest advancement class (1 untrained, 2 trained, 3 specialized) that has a score.</summary>
    public uint MinLevel { get; set; }
    public SkillFormula Formula { get; set; } = new(0, 0, 0);
}

/// <summary>Two attribute ids (0 for none) whose values are added and divided by the divisor.</summary>
public sealed record SkillFormula(uint Attribute1, uint Attribute2, uint Divisor);
