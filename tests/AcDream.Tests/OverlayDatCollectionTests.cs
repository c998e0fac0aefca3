/*
 * Tests OverlayDatCollection, a read-only view that joins a base DatCollection with a
 * DatOverlayStore. Overlay files shadow base files, purges hide base ids, and an overlay iteration
 * wins only when it is higher. Saves are refused, and decoded objects are cached until the overlay
 * rewrites them. The fixture gives the base the same MapperDid-to-0x22000001 chain as the resolver
 * tests, built with their Mapper helper.
 */
using AcDream.Content;
using AcDream.Content.Overlay;
using DatReaderWriter;
using DatReaderWriter.DBObjs;
using DatReaderWriter.Enums;
using static AcDream.Tests.CreatureDisplayNameResolverTests;

namespace AcDream.Tests;

public sealed class OverlayDatCollectionTests : IDisposable
{
    private readonly string _directory = Directory.CreateTempSubdirectory().FullName;
    private readonly DatCollection _dats = new("/dats");
    private readonly DatOverlayStore _store;
    private readonly OverlayDatCollection _overlaid;

    public OverlayDatCollectionTests()
    {
        _store = new DatOverlayStore(_directory);
        // The view is created before the base saves, and those saves are still seen through it.
        _overlaid = new OverlayDatCollection(_dats, _store);
        _dats.TrySave(Mapper(0x22000001, 0, (1, "Olthoi"), (2, "Drudge")));
        _dats.TrySave(Mapper(CreatureDisplayNameResolver.MapperDid, 0x22000001, (3, "Mosswart")));
    }

    public void Dispose()
    {
        _overlaid.Dispose();
        Directory.Delete(_directory, recursive: true);
    }

    /// <summary>
    /// Stores a mapper's packed bytes under its own id, the form in which the overlaid collection
    /// reads it.
    /// </summary>
    private void Overlay(DatOverlayDatabase database, EnumMapper mapper) => _store.Write(database, mapper.Id, mapper.Pack());

    [Fact]
    public void AnOverlaidMapperShadowsTheBase_AndAnIdOnlyTheBaseHasFallsThrough()
    {
        // Only MapperDid is overlaid. Its base 0x22000001 still comes from the base collection, so
        // type 2 stays "Drudge".
        Overlay(DatOverlayDatabase.Portal, Mapper(CreatureDisplayNameResolver.MapperDid, 0x22000001, (3, "Mosswart_Elder")));

        var names = CreatureDisplayNameResolver.Load(_overlaid);

        Assert.Equal("Mosswart Elder", names.Resolve(3));
        Assert.Equal("Drudge", names.Resolve(2));
    }

    [Fact]
    public void PurgedIdsAreHidden_AndOverlayIdsAreListedOnlyInTheirTypesRange()
    {
        // The leading 0 picks the same target that TryGetFileBytes takes below.
        _dats.TrySave(0, Mapper(0x01010100, 0));
        _store.Purge(DatOverlayDatabase.Portal, 0x22000001);
        _store.Purge(DatOverlayDatabase.Cell, 0x01010100);
        Overlay(DatOverlayDatabase.Portal, Mapper(0x22000002, 0));
        // 0x05000001 lies outside EnumMapper's id range, 0x22000000 to 0x22FFFFFF, so it is not
        // listed even though it is a Portal overlay file.
        Overlay(DatOverlayDatabase.Portal, Mapper(0x05000001, 0));

        Assert.Null(_overlaid.Get<EnumMapper>(0x22000001));
        // 0x22000002 comes from the overlay and MapperDid from the base; the purged 0x22000001 is
        // missing.
        Assert.Equal([0x22000002u, CreatureDisplayNameResolver.MapperDid], _overlaid.GetAllIdsOfType<EnumMapper>().Order());
        var buffer = Array.Empty<byte>();
        // The Cell purge also hides the base file from raw byte reads.
        Assert.False(_overlaid.TryGetFileBytes(0, 0x01010100, ref buffer, out _));
    }

    [Fact]
    public void APortalTypedObjectMissingFromPortal_IsFoundInHighRes()
    {
        // Saved only to HighRes, yet Get finds it, although EnumMapper is a Portal type.
        _dats.HighRes.Db.TrySave(Mapper(0x22000005, 0, (1, "High_res")));

        Assert.Equal("High_res", _overlaid.Get<EnumMapper>(0x22000005)!.IdToStringMap[1].Value);
    }

    [Fact]
    public void AnIterationIsTheOverlaysOnlyWhenHigher()
    {
        _dats.Portal.Db.Iteration = 10;
        _dats.Cell.Db.Iteration = 2;
        _store.SetIteration(DatOverlayDatabase.Portal, 11);
        _store.SetIteration(DatOverlayDatabase.Cell, 1);

        // Portal takes the overlay's 11 over 10, while Cell keeps the base's 2 over the lower 1.
        // HighRes and Language are 0 on both sides.
        Assert.Null(new DatIdentityExpectation(11, 2, 0, 0).Verify(_overlaid));
    }

    [Fact]
    public void ResolveId_AnswersWithTheOverlaidDatabase()
    {
        Overlay(DatOverlayDatabase.HighRes, Mapper(0x22000009, 0));

        // The answers name the overlaid databases, not the base ones. After the purge, ResolveId
        // gives nothing for that id.
        Assert.Equal([new(_overlaid.HighRes, DBObjType.EnumMapper)], _overlaid.ResolveId(0x22000009));
        Assert.Equal([new(_overlaid.Portal, DBObjType.EnumMapper)], _overlaid.ResolveId(0x22000001));
        _store.Purge(DatOverlayDatabase.Portal, 0x22000001);
        Assert.Empty(_overlaid.ResolveId(0x22000001));
    }

    [Fact]
    public void SavesAreRefused()
    {
        // Both the collection and its Portal database throw.
        Assert.Throws<NotSupportedException>(() => _overlaid.TrySave(Mapper(0x22000001, 0)));
        Assert.Throws<NotSupportedException>(() => _overlaid.Portal.TrySave(Mapper(0x22000001, 0)));
    }

    [Fact]
    public void ASecondReadIsACacheHit_AndAReadAfterAWriteGivesTheNewValue()
    {
        Overlay(DatOverlayDatabase.Portal, Mapper(0x22000002, 0, (1, "First")));
        Assert.Equal("First", _overlaid.Get<EnumMapper>(0x22000002)!.IdToStringMap[1].Value);
        Assert.Equal("First", _overlaid.Get<EnumMapper>(0x22000002)!.IdToStringMap[1].Value);
        // Two reads of one id give CacheStats(1, 1, 0): the first read decodes the object, and the
        // second reuses it.
        Assert.Equal(new CacheStats(1, 1, 0), _overlaid.OverlayCacheStats);

        // Rewriting the same id must drop the cached object; otherwise the next read would still
        // give "First".
        Overlay(DatOverlayDatabase.Portal, Mapper(0x22000002, 0, (1, "Second")));

        Assert.Equal("Second", _overlaid.Get<EnumMapper>(0x22000002)!.IdToStringMap[1].Value);
    }
}
