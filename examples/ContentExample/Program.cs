/*
 * Builds an in-memory base collection holding a two-level creature-type mapper chain, then writes
 * an overlay into the given directory that replaces the derived mapper and raises the portal
 * iteration. Both are read together through an OverlayDatCollection. The program checks the
 * combined iterations against the identity in the second argument, then prints the creature name
 * for each remaining argument.
 */
using AcDream.Content;
using AcDream.Content.Overlay;
using DatReaderWriter;
using DatReaderWriter.DBObjs;

// Usage: ContentExample <overlay directory> <expected identity, e.g. "10, 2, 12, 1"> <creature type>...
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: ContentExample <overlay directory> <expected identity> <creature type>...");
    return 1;
}

// The base collection (the DatReaderWriter stand-in, in memory): a creature-type mapper chain.
var dats = new DatCollection(AppContext.BaseDirectory);
dats.Portal.Db.Iteration = 9;
dats.Cell.Db.Iteration = 2;
dats.HighRes.Db.Iteration = 12;
dats.Language.Db.Iteration = 1;
dats.TrySave(Mapper(0x22000001, 0, (1, "Olthoi"), (2, "Banderling"), (3, "Drudge")));
// The derived mapper at MapperDid names only type 2; types 1 and 3 come from its base, 0x22000001.
dats.TrySave(Mapper(CreatureDisplayNameResolver.MapperDid, 0x22000001, (2, "Mosswart_Elder")));

// The overlay renames creature type 3 and raises the portal iteration.
var store = new DatOverlayStore(args[0]);
// The overlay replaces the whole MapperDid mapper, so it repeats type 2 to keep it. An argument of
// 3 then prints "Drudge Ravener", with the underscore shown as a space.
store.Write(DatOverlayDatabase.Portal, CreatureDisplayNameResolver.MapperDid,
    Mapper(CreatureDisplayNameResolver.MapperDid, 0x22000001, (2, "Mosswart_Elder"), (3, "Drudge_Ravener")).Pack());
// The overlay's 10 is higher than the base's 9, so the identity "10, 2, 12, 1" matches.
store.SetIteration(DatOverlayDatabase.Portal, 10);

using var overlaid = new OverlayDatCollection(dats, store);
var expected = DatIdentityExpectation.TryParse(args[1]);
// Verify gives null on a match and otherwise a message naming the mismatches.
Console.WriteLine(expected is null
    ? $"'{args[1]}' is not a DAT identity (four numbers: portal, cell, highres, language)."
    : expected.Verify(overlaid) ?? $"The DAT files match identity {expected}.");

var names = CreatureDisplayNameResolver.Load(overlaid);
foreach (var type in args.Skip(2))
    Console.WriteLine($"{type}: {(int.TryParse(type, out var number) ? names.Resolve(number) : string.Empty)}");
return 0;

static EnumMapper Mapper(uint id, uint baseMapper, params (uint Id, string Name)[] names) => new()
{
    Id = id,
    BaseEnumMap = baseMapper,
    IdToStringMap = names.ToDictionary(name => name.Id, name => new DatString(name.Name)),
};
