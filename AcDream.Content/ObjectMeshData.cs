namespace AcDream.Content;

/// <summary>A materialized mesh: its texture batches, listed by surface id.</summary>
public sealed class ObjectMeshData
{
    public Dictionary<uint, List<TextureBatchData>> TextureBatches { get; init; } = new();
}

/// <summary>One batch of a mesh drawn with one surface.</summary>
public sealed class TextureBatchData
{
    public bool IsCellShell { get; init; }
    /// <summary>The index of the static surface the batch was built from.</summary>
    public int SourceSurfaceIndex { get; init; }
}
