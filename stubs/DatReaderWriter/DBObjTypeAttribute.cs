// Stand-in for the DatReaderWriter library, which no registry here serves.
using DatReaderWriter.Enums;

namespace DatReaderWriter.Lib.Attributes;

/// <summary>Gives an object class's archive kind, object type and the ids it may take.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class DBObjTypeAttribute(DatFileType datFileType, DBObjType dbObjType, uint firstId, uint lastId) : Attribute
{
    public DatFileType DatFileType { get; } = datFileType;
    public DBObjType DBObjType { get; } = dbObjType;
    public uint FirstId { get; } = firstId;
    public uint LastId { get; } = lastId;
}
