/*
 * Parses the four expected DAT iterations from comma-separated text and checks a loaded DAT
 * collection against them. TryParse returns null instead of throwing on malformed input, Verify
 * gathers every mismatch into one message, and ToString writes the same comma form that TryParse
 * reads back.
 */
using System.Globalization;

namespace AcDream.Content;

/// <summary>The logical iterations of AC world data this build is written for.</summary>
public sealed record DatIdentityExpectation(
    uint PortalIteration,
    uint CellIteration,
    uint HighResIteration,
    uint LanguageIteration)
{
    /// <summary>Four numbers — portal, cell, highres, language — e.g. <c>10, 2, 12, 1</c>.</summary>
    public static DatIdentityExpectation? TryParse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        // "10, 2, 12, 1" splits into four trimmed parts; an empty part, as in "10,,12,1", later
        // fails to parse.
        var parts = text.Split(',', StringSplitOptions.TrimEntries);
        if (parts.Length != 4) return null;

        var values = new uint[4];
        for (int i = 0; i < 4; i++)
        {
            // NumberStyles.None rejects a sign, a decimal point or inner spaces, so "+10" returns
            // null.
            if (!uint.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out values[i]))
                return null;
        }

        return new DatIdentityExpectation(values[0], values[1], values[2], values[3]);
    }

    /// <summary>Null when the collection matches; otherwise the message a client is shown.</summary>
    public string? Verify(IDatReaderWriter dats)
    {
        ArgumentNullException.ThrowIfNull(dats);
        var mismatches = new List<string>(4);
        // All four are compared before returning, so the message can read "portal iteration 9,
        // expected 10; cell iteration 1, expected 2".
        Compare("portal", PortalIteration, dats.PortalIteration, mismatches);
        Compare("cell", CellIteration, dats.CellIteration, mismatches);
        Compare("highres", HighResIteration, dats.HighResIteration, mismatches);
        Compare("language", LanguageIteration, dats.LanguageIteration, mismatches);

        return mismatches.Count == 0
            ? null
            : $"The DAT files in '{dats.SourceDirectory}' are not the world data this server needs " +
              $"({string.Join("; ", mismatches)}). Run the launcher's setup to download the right world data.";
    }

    public override string ToString()
        => string.Create(CultureInfo.InvariantCulture,
            $"{PortalIteration},{CellIteration},{HighResIteration},{LanguageIteration}");

    private static void Compare(string name, uint expected, int actual, List<string> mismatches)
    {
        // A negative reported iteration counts as a mismatch whatever value was expected.
        if (actual < 0 || actual != expected)
            mismatches.Add($"{name} iteration {actual}, expected {expected}");
    }
}
