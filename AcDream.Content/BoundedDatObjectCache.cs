using System.Diagnostics.CodeAnalysis;

namespace AcDream.Content;

/// <summary>
/// Decoded DAT objects by file id, bounded by entry count and by the total length of the bytes
/// they were decoded from; the least recently used entry goes first. An entry is only served for
/// the same bytes it was decoded from, so a changed file is decoded again. Not thread-safe: the
/// caller serializes access.
/// </summary>
public sealed class BoundedDatObjectCache(int maxEntries, long maxBytes, Action<uint>? evicted)
{
    private readonly Dictionary<uint, LinkedListNode<Entry>> _entries = new();
    /// <summary>Most recently used first.</summary>
    private readonly LinkedList<Entry> _order = new();
    private long _bytes;
    private CacheStats _stats;

    public CacheStats Stats => _stats;

    public bool TryGet<T>(uint fileId, byte[] source, [MaybeNullWhen(false)] out T value)
    {
        if (_entries.TryGetValue(fileId, out var node) && node.Value.Value is T cached
            && node.Value.Source.AsSpan().SequenceEqual(source))
        {
            _order.Remove(node);
            _order.AddFirst(node);
            _stats = _stats with { Hits = _stats.Hits + 1 };
            value = cached;
            return true;
        }

        _stats = _stats with { Misses = _stats.Misses + 1 };
        value = default;
        return false;
    }

    /// <summary>Adds or replaces the entry for the id, then evicts until both bounds hold.</summary>
    public void Add(uint fileId, byte[] source, object value)
    {
        if (_entries.Remove(fileId, out var old))
            Unlink(old);

        _entries[fileId] = _order.AddFirst(new Entry(fileId, source, value));
        _bytes += source.Length;
        while (_entries.Count > maxEntries || _bytes > maxBytes)
        {
            var last = _order.Last!;
            _entries.Remove(last.Value.FileId);
            Unlink(last);
            _stats = _stats with { Evictions = _stats.Evictions + 1 };
            evicted?.Invoke(last.Value.FileId);
        }
    }

    private void Unlink(LinkedListNode<Entry> node)
    {
        _order.Remove(node);
        _bytes -= node.Value.Source.Length;
    }

    private sealed record Entry(uint FileId, byte[] Source, object Value);
}
