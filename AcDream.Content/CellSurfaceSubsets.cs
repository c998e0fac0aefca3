using DatReaderWriter.DBObjs;

namespace AcDream.Content;

/// <summary>Shared immutable selections from a cell's fully materialized static surfaces.</summary>
public static class CellSurfaceSubsets
{
    /// <summary>
    /// Cell-shell surfaces ordered by their source static-surface index.
    /// </summary>
    public static IEnumerable<TextureBatchData> InAscendingSurfaceOrder(ObjectMeshData mesh)
        => mesh.TextureBatches.Values
            .SelectMany(static batches => batches)
            .Where(static batch => batch.IsCellShell)
            .OrderBy(static batch => batch.SourceSurfaceIndex);
}
