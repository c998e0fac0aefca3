/*
 * Tests that CreatureDisplayNameResolver.Load starts from the mapper at MapperDid and merges in
 * its base chain, with the derived entries winning. It also checks that underscores are shown as
 * spaces, that a base cycle ends, and that an absent MapperDid gives empty names.
 */
using AcDream.Content;
using DatReaderWriter;
using DatReaderWriter.DBObjs;

namespace AcDream.Tests;

public class CreatureDisplayNameResolverTests
{
    /// <summary>
    /// Shared with OverlayDatCollectionTests through using static. A repeated id in the pairs would
    /// make ToDictionary throw.
    /// </summary>
    internal static EnumMapper Mapper(uint id, uint baseMapper, params (uint Id, string Name)[] names) => new()
    {
        Id = id,
        BaseEnumMap = baseMapper,
        IdToStringMap = names.ToDictionary(name => name.Id, name => new DatString(name.Name)),
    };

    [Fact]
    public void Load_ReadsMapperAndBase_DerivedWins_UnderscoresAsSpaces()
    {
        using var dats = new DatCollection("/dats");
        dats.TrySave(Mapper(0x22000001, 0, (1, "Olthoi"), (2, "Drudge")));
        dats.TrySave(Mapper(CreatureDisplayNameResolver.MapperDid, 0x22000001, (2, "Drudge_Ravener"), (3, "Mosswart")));

        var names = CreatureDisplayNameResolver.Load(dats);

        Assert.Equal("Olthoi", names.Resolve(1));
        // For type 2, the derived "Drudge_Ravener" overrides the base "Drudge".
        Assert.Equal("Drudge Ravener", names.Resolve(2));
        Assert.Equal("Mosswart", names.Resolve(3));
        // An id that neither mapper has resolves to an empty string, not null.
        Assert.Equal("", names.Resolve(4));
    }

    [Fact]
    public void Load_EndsABaseCycle()
    {
        using var dats = new DatCollection("/dats");
        // 0x22000001 names MapperDid as its base, so following the base ids would loop forever
        // unless Load stops. Both mappers' names are still read.
        dats.TrySave(Mapper(0x22000001, CreatureDisplayNameResolver.MapperDid, (1, "Olthoi")));
        dats.TrySave(Mapper(CreatureDisplayNameResolver.MapperDid, 0x22000001, (2, "Drudge")));

        var names = CreatureDisplayNameResolver.Load(dats);

        Assert.Equal("Olthoi", names.Resolve(1));
        Assert.Equal("Drudge", names.Resolve(2));
    }

    [Fact]
    public void Load_MissingMapperGivesEmptyNames()
    {
        using var dats = new DatCollection("/dats");
        // Only 0x22000001 exists, and Load reaches mappers only from MapperDid, so type 1 stays
        // empty.
        dats.TrySave(Mapper(0x22000001, 0, (1, "Olthoi")));

        Assert.Equal("", CreatureDisplayNameResolver.Load(dats).Resolve(1));
    }
}
