using DatReaderWriter.DBObjs;
using DatReaderWriter.Enums;

namespace AcDream.Content.Skills;

/// <summary>
/// Resolves the character-sheet display score for a skill from its table
/// formula and the current attribute values. Unknown skills and advancement
/// classes below the skill's minimum resolve to zero.
/// </summary>
public sealed class LiveSkillCreditResolver
{
    private readonly SkillTable? _skillTable;

    public LiveSkillCreditResolver(SkillTable? skillTable)
        => _skillTable = skillTable;

    public uint Resolve(
        uint skillId,
        uint advancementClass,
        IReadOnlyDictionary<uint, uint> attributeCurrents)
    {
        ArgumentNullException.ThrowIfNull(attributeCurrents);
        // A null table, a table with no skills, an unknown skill id, or an advancement class below
        // MinLevel all return zero before any attribute is read.
        if (_skillTable?.Skills is null
            || !_skillTable.Skills.TryGetValue((SkillId)skillId, out var skill)
            || advancementClass < skill.MinLevel)
            return 0;

        var formula = skill.Formula;
        // An attribute missing from the dictionary reads as zero, so the formula still runs
        // instead of failing.
        attributeCurrents.TryGetValue((uint)formula.Attribute1, out var attribute1);
        attributeCurrents.TryGetValue((uint)formula.Attribute2, out var attribute2);
        // When TryCalculate rejects the formula, the result is also zero.
        return RetailSkillFormula.TryCalculate(
            formula,
            attribute1,
            attribute2,
            out var score)
            ? score
            : 0;
    }
}
