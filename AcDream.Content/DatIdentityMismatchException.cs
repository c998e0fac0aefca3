namespace AcDream.Content;

/// <summary>
/// Thrown when a DAT collection is not the world data this build is written for.
/// </summary>
public sealed class DatIdentityMismatchException : NotSupportedException
{
    /// <summary>
    /// Derives from NotSupportedException, so handlers for that type also catch a mismatch.
    /// </summary>
    public DatIdentityMismatchException(string message)
        : base(message) { }
}
