// Stand-in for the DatReaderWriter library, which no registry here serves.
namespace DatReaderWriter.Enums;

/// <summary>The archive kind of a database; the zero value is none of them.</summary>
public enum DatFileType
{
    Undefined,
    Cell,
    Portal,
    Local,
}

public enum DBObjType
{
    None,
    EnumMapper,
    SkillTable,
}

public enum SkillId : uint
{
    Undefined,
}
