/*
 * Checks that InAscendingSurfaceOrder gathers only cell-shell batches from every surface key and
 * orders them by SourceSurfaceIndex, not by key or insertion order.
 */
using AcDream.Content;

namespace AcDream.Tests;

public class CellSurfaceSubsetsTests
{
    [Fact]
    public void InAscendingSurfaceOrder_GivesCellShellBatchesAcrossSurfacesBySourceIndex()
    {
        var mesh = new ObjectMeshData
        {
            TextureBatches =
            {
                [0x08000010] = [new() { IsCellShell = true, SourceSurfaceIndex = 3 }, new() { SourceSurfaceIndex = 0 }],
                [0x08000020] = [new() { IsCellShell = true, SourceSurfaceIndex = 1 }, new() { IsCellShell = true, SourceSurfaceIndex = 2 }],
            },
        };

        // The non-shell batch with index 0 is dropped, and the shells 3, 1 and 2 come back as 1,
        // 2, 3.
        var indices = CellSurfaceSubsets.InAscendingSurfaceOrder(mesh).Select(batch => batch.SourceSurfaceIndex);

        Assert.Equal([1, 2, 3], indices);
    }
}
