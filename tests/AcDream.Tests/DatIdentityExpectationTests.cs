/*
 * Tests DatIdentityExpectation, which holds four iterations (portal, cell, highres, language). It
 * covers parsing them from comma-separated text, printing them back, and Verify, which compares
 * them with a collection's database iterations.
 */
using AcDream.Content;
using DatReaderWriter;

namespace AcDream.Tests;

public class DatIdentityExpectationTests
{
    [Fact]
    public void TryParse_RoundTripsThroughToString()
    {
        var expected = DatIdentityExpectation.TryParse("10, 2, 12, 1");

        Assert.Equal(new DatIdentityExpectation(10, 2, 12, 1), expected);
        // Spaces are not kept, so parsing "10, 2, 12, 1" prints back as "10,2,12,1".
        Assert.Equal("10,2,12,1", expected!.ToString());
        Assert.Equal(expected, DatIdentityExpectation.TryParse(expected.ToString()));
    }

    /// <summary>
    /// An empty field, a negative number or only three numbers each give null.
    /// </summary>
    [Theory]
    [InlineData("10,,12,1")]
    [InlineData("10,-2,12,1")]
    [InlineData("10,2,12")]
    public void TryParse_MalformedGivesNull(string text)
        => Assert.Null(DatIdentityExpectation.TryParse(text));

    [Fact]
    public void Verify_NullWhenMatching_OneMessageNamingEveryMismatch()
    {
        using var dats = new DatCollection("/dats");
        dats.Portal.Db.Iteration = 10;
        dats.Cell.Db.Iteration = 2;
        dats.HighRes.Db.Iteration = 12;
        dats.Language.Db.Iteration = 1;

        Assert.Null(new DatIdentityExpectation(10, 2, 12, 1).Verify(dats));
        // Every field differs here, and all four mismatches appear in one message in portal, cell,
        // highres, language order, joined by "; ". The message also names the collection's
        // directory in quotes.
        var message = new DatIdentityExpectation(11, 3, 13, 2).Verify(dats);
        Assert.Contains("'/dats'", message);
        Assert.Contains("portal iteration 10, expected 11; cell iteration 2, expected 3; " +
                        "highres iteration 12, expected 13; language iteration 1, expected 2", message);
    }
}
