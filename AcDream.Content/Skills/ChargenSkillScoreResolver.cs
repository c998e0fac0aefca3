using AcDream.Core.CharGen;

namespace AcDream.Content.Skills;

/// <summary>
/// Resolves a skill's score for the selected skill advancement class during
/// character creation. Missing skill detail is an explicit zero rather than an
/// estimate.
/// </summary>
public sealed class ChargenSkillScoreResolver
{
    private readonly ChargenOptions _options;

    public ChargenSkillScoreResolver(ChargenOptions options) => _options = options;

    public uint Resolve(uint skillId, ChargenAttributeValues attributes, ChargenSkillAdvancementClass level)
    {
        // Without skill detail the result is zero, whatever the attributes or advancement class.
        if (!_options.TryGetSkillDetail(skillId, out var detail)) return 0;

        uint firstValue = ResolveAttribute(detail.Formula.Attribute1, attributes);
        uint secondValue = ResolveAttribute(detail.Formula.Attribute2, attributes);
        return RetailSkillFormula.CalculateChargenScore(detail, firstValue, secondValue, level);
    }

    /// <summary>
    /// Ids 1 to 6 map to the six chargen attributes, and any other id, zero included, gives zero.
    /// Negative values clamp to zero before the cast, so they never wrap to a huge uint.
    /// </summary>
    private static uint ResolveAttribute(uint attributeId, ChargenAttributeValues attributes) => attributeId switch
    {
        1 => (uint)Math.Max(0, attributes.Strength),
        2 => (uint)Math.Max(0, attributes.Endurance),
        3 => (uint)Math.Max(0, attributes.Quickness),
        4 => (uint)Math.Max(0, attributes.Coordination),
        5 => (uint)Math.Max(0, attributes.Focus),
        6 => (uint)Math.Max(0, attributes.Self),
        _ => 0
    };
}
