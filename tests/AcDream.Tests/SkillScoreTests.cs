/*
 * Tests two skill scorers. LiveSkillCreditResolver reads a SkillTable and current attribute values
 * keyed by attribute number. ChargenSkillScoreResolver reads chargen options built from the same
 * skills and the attributes chosen at creation. Both score a skill by dividing the sum of its
 * formula's attributes by its divisor and rounding to the nearest whole number. They give 0 when
 * the skill is unknown, the level is below MinLevel, or the divisor is 0.
 */
using AcDream.Content.Skills;
using AcDream.Core.CharGen;
using DatReaderWriter.DBObjs;
using DatReaderWriter.Enums;

namespace AcDream.Tests;

public class SkillScoreTests
{
    // Skill 6 is (Coordination + Quickness) / 3 from untrained up; skill 20 is Focus / 2 from trained
    // up; skill 30 has divisor 0.
    private static readonly SkillTable Table = new()
    {
        Skills =
        {
            [(SkillId)6] = new() { MinLevel = 1, Formula = new(4, 3, 3) },
            [(SkillId)20] = new() { MinLevel = 2, Formula = new(5, 0, 2) },
            [(SkillId)30] = new() { MinLevel = 1, Formula = new(1, 0, 0) },
        },
    };

    /// <summary>
    /// Keyed by attribute number, as the formulas name them.
    /// </summary>
    private static readonly Dictionary<uint, uint> Currents = new() { [3] = 91, [4] = 100, [5] = 61 };

    [Fact]
    public void Live_ScoresTheFormulaRoundedToNearest()
        => Assert.Equal(64u, new LiveSkillCreditResolver(Table).Resolve(6, 1, Currents));

    [Fact]
    public void Live_ZeroForUnknownSkillNoTableBelowMinLevelOrDivisorZero_MissingAttributeReadsZero()
    {
        var resolver = new LiveSkillCreditResolver(Table);

        Assert.Equal(0u, resolver.Resolve(99, 1, Currents));
        // With no table, every skill scores 0.
        Assert.Equal(0u, new LiveSkillCreditResolver(null).Resolve(6, 1, Currents));
        // Level 1 is below skill 20's MinLevel of 2.
        Assert.Equal(0u, resolver.Resolve(20, 1, Currents));
        // The divisor is 0, so the score is 0 rather than an exception, even though attribute 1 is
        // present.
        Assert.Equal(0u, resolver.Resolve(30, 1, new Dictionary<uint, uint> { [1] = 50 }));
        // Attribute 3 is missing and reads as 0, so the score is 100 / 3 = 33.3, which gives 33.
        Assert.Equal(33u, resolver.Resolve(6, 1, new Dictionary<uint, uint> { [4] = 100 }));
    }

    /// <summary>
    /// The table's SkillId keys become plain uint keys for the chargen options.
    /// </summary>
    private static readonly ChargenSkillScoreResolver Chargen = new(new ChargenOptions(
        Table.Skills.ToDictionary(skill => (uint)skill.Key, skill => skill.Value)));

    private static readonly ChargenAttributeValues Attributes = new(10, 10, 91, 100, 61, 10);

    [Fact]
    public void Chargen_ScoresTheFormulaOfTheAttributesChosen()
        => Assert.Equal(64u, Chargen.Resolve(6, Attributes, ChargenSkillAdvancementClass.Untrained));

    [Fact]
    public void Chargen_TrainedAdds5_SpecializedAdds10_ZeroForUnknownSkillOrBelowMinLevel()
    {
        // Focus 61 / 2 = 30.5 rounds to 31; Trained adds 5 for 36, and Specialized adds 10 for 41.
        Assert.Equal(36u, Chargen.Resolve(20, Attributes, ChargenSkillAdvancementClass.Trained));
        Assert.Equal(41u, Chargen.Resolve(20, Attributes, ChargenSkillAdvancementClass.Specialized));
        // Untrained stays below skill 20's MinLevel of 2, so the score is 0.
        Assert.Equal(0u, Chargen.Resolve(20, Attributes, ChargenSkillAdvancementClass.Untrained));
        Assert.Equal(0u, Chargen.Resolve(99, Attributes, ChargenSkillAdvancementClass.Specialized));
    }

    [Fact]
    public void Chargen_ANegativeAttributeCountsAsZero()
        => Assert.Equal(33u, Chargen.Resolve(6, Attributes with { Quickness = -50 }, ChargenSkillAdvancementClass.Untrained));
}
