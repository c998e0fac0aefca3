namespace AcDream.Core.CharGen;

/// <summary>The six attribute values chosen during character creation.</summary>
public sealed record ChargenAttributeValues(int Strength, int Endurance, int Quickness, int Coordination, int Focus, int Self);
