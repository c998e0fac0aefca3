/*
 * Tests DatOverlayStore, which keeps per-database file bytes, purge marks and iterations under a
 * directory. Each test instance gets its own temporary directory, which Dispose deletes. The
 * second test shows that the state lives in the directory, because a new store sees it.
 */
using AcDream.Content.Overlay;

namespace AcDream.Tests;

public sealed class DatOverlayStoreTests : IDisposable
{
    private readonly string _directory = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_directory, recursive: true);

    [Fact]
    public void WritePurgeAndSetIteration_AreReadBackAndCountedInTheFingerprint()
    {
        var store = new DatOverlayStore(_directory);

        store.Write(DatOverlayDatabase.Portal, 0x22000001, [1, 2]);
        store.Write(DatOverlayDatabase.Portal, 0x22000002, [3]);
        // Writing an id again replaces its bytes, so [4, 5, 6] is read back.
        store.Write(DatOverlayDatabase.Portal, 0x22000002, [4, 5, 6]);
        store.Purge(DatOverlayDatabase.Portal, 0x22000001);
        // A purge is recorded even for an id that was never written.
        store.Purge(DatOverlayDatabase.Cell, 0x01010100);
        store.SetIteration(DatOverlayDatabase.Portal, 7);

        Assert.False(store.TryGetFileBytes(DatOverlayDatabase.Portal, 0x22000001, out _));
        Assert.True(store.TryGetFileBytes(DatOverlayDatabase.Portal, 0x22000002, out var bytes));
        Assert.Equal([4, 5, 6], bytes);
        Assert.True(store.IsPurged(DatOverlayDatabase.Portal, 0x22000001));
        Assert.Equal(7u, store.GetIteration(DatOverlayDatabase.Portal));
        // Each part reads iteration/files/purges, in the order Portal, Cell, Language, HighRes.
        // Portal has iteration 7, one file (0x22000002) and one purge (0x22000001). Cell has only
        // its purge.
        Assert.Equal("Portal=7/1/1;Cell=0/0/1;Language=0/0/0;HighRes=0/0/0", store.Fingerprint());

        store.Write(DatOverlayDatabase.Portal, 0x22000001, [9]);
        Assert.False(store.IsPurged(DatOverlayDatabase.Portal, 0x22000001));
        // Writing a purged id clears its purge mark, so Portal now counts 2 files.
        Assert.Equal(2, store.FileCount(DatOverlayDatabase.Portal));
    }

    [Fact]
    public void ASecondStoreOnTheDirectory_SeesTheSameIdsDeletionsAndIterations()
    {
        var first = new DatOverlayStore(_directory);
        first.Write(DatOverlayDatabase.HighRes, 0x22000003, [1]);
        first.Purge(DatOverlayDatabase.Language, 0x31000001);
        first.SetIteration(DatOverlayDatabase.Cell, 4);

        // Created after every change, so it can learn them only from the directory.
        var second = new DatOverlayStore(_directory);

        Assert.Equal([0x22000003u], second.FileIds(DatOverlayDatabase.HighRes));
        Assert.True(second.IsPurged(DatOverlayDatabase.Language, 0x31000001));
        Assert.Equal(4u, second.GetIteration(DatOverlayDatabase.Cell));
        Assert.Equal(first.Fingerprint(), second.Fingerprint());
    }
}
