using System.Diagnostics.CodeAnalysis;
using DatReaderWriter.DBObjs;

namespace AcDream.Core.CharGen;

/// <summary>What character creation offers: the skill table's entries by skill id.</summary>
public sealed class ChargenOptions(IReadOnlyDictionary<uint, SkillBase> skills)
{
    public bool TryGetSkillDetail(uint skillId, [MaybeNullWhen(false)] out SkillBase detail)
        => skills.TryGetValue(skillId, out detail);
}
