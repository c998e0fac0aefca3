namespace AcDream.Core.CharGen;

/// <summary>Numbered as the live advancement class is.</summary>
public enum ChargenSkillAdvancementClass : uint
{
    Untrained = 1,
    Trained = 2,
    Specialized = 3,
}
