namespace AcDream.Content;

/// <summary>What a cache counts; caches' counts add up.</summary>
public readonly record struct CacheStats(long Hits, long Misses, long Evictions)
{
    public static CacheStats operator +(CacheStats left, CacheStats right)
        => new(left.Hits + right.Hits, left.Misses + right.Misses, left.Evictions + right.Evictions);
}
