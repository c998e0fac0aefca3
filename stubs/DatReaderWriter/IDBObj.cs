// Stand-in for the DatReaderWriter library, which no registry here serves.
using DatReaderWriter.Enums;

namespace DatReaderWriter.Lib.IO;

/// <summary>An object stored in a database under its id, encoded to and decoded from bytes.</summary>
public interface IDBObj
{
    DBObjType DBObjType { get; }
    uint Id { get; set; }
    byte[] Pack();
    void Unpack(byte[] bytes);
}
