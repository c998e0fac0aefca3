using AcDream.Core.CharGen;
using DatReaderWriter.DBObjs;

namespace AcDream.Content.Skills;

/// <summary>The retail skill score: the formula's two attribute values summed and divided.</summary>
public static class RetailSkillFormula
{
    /// <summary>
    /// Rounds to the nearest whole number. False when the divisor is 0, as such a formula has no
    /// score.
    /// </summary>
    public static bool TryCalculate(SkillFormula formula, uint attribute1, uint attribute2, out uint score)
    {
        if (formula.Divisor == 0)
        {
            score = 0;
            return false;
        }

        score = (uint)Math.Round(((ulong)attribute1 + attribute2) / (double)formula.Divisor, MidpointRounding.AwayFromZero);
        return true;
    }

    /// <summary>
    /// Zero below the skill's lowest advancement class or for a formula with no score; otherwise
    /// the score plus 5 when trained and 10 when specialized.
    /// </summary>
    public static uint CalculateChargenScore(SkillBase detail, uint firstValue, uint secondValue, ChargenSkillAdvancementClass level)
    {
        if ((uint)level < detail.MinLevel || !TryCalculate(detail.Formula, firstValue, secondValue, out var score))
            return 0;

        return level switch
        {
            ChargenSkillAdvancementClass.Trained => score + 5,
            ChargenSkillAdvancementClass.Specialized => score + 10,
            _ => score,
        };
    }
}
