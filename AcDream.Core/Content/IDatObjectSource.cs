using System.Diagnostics.CodeAnalysis;
using DatReaderWriter.Lib.IO;

namespace AcDream.Core.Content;

/// <summary>Reads DAT objects by id, with the same signatures as the DAT reader's own reads.</summary>
public interface IDatObjectSource
{
    /// <summary>A miss returns default instead of throwing.</summary>
    [return: MaybeNull]
    T Get<T>(uint fileId) where T : IDBObj;

    bool TryGet<T>(uint fileId, [MaybeNullWhen(false)] out T value) where T : IDBObj;
}
