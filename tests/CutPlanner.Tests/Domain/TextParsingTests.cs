/*
 * Pins down the two text parsers. LengthParser reads single lengths with units, fractions and
 * digit groups. PartTextParser reads pasted part lists, both free text and tab- or
 * semicolon-separated columns. Each parsed line keeps its source text and carries either a part or
 * an error.
 */
using CutPlanner.Domain;
using CutPlanner.Domain.Text;

namespace CutPlanner.Tests.Domain;

public class TextParsingTests
{
    /// <summary>
    /// Millimetres is only the fallback unit. "1,2 м" has a decimal comma and metres. The inch mark
    /// turns 47 1/2 into 47.5 × 25.4 = 1206.5 mm. The space in "1 200" separates digit groups.
    /// </summary>
    [Theory]
    [InlineData("1200", 1200)]
    [InlineData("1,2 м", 1200)]
    [InlineData("47 1/2\"", 1206.5)]
    [InlineData("1 200 мм", 1200)]
    public void LengthParserReadsTheHelpExamples(string text, decimal millimetres)
    {
        Assert.True(LengthParser.TryParse(text, LengthUnit.Millimetre, out var length));
        Assert.Equal(millimetres, length.Millimetres);
    }

    [Theory]
    [InlineData("")]
    [InlineData("-5")]
    [InlineData("1/0")]
    public void LengthParserRejectsWhatIsNoLength(string text)
    {
        // Even a failed parse must set the out length to Length.Zero.
        Assert.False(LengthParser.TryParse(text, LengthUnit.Millimetre, out var length));
        Assert.Equal(Length.Zero, length);
    }

    [Fact]
    public void PartTextParserReadsFreeTextAndColumnsAndReportsBadLines()
    {
        var text = string.Join("\n",
            "1200x4", "1200 4 шт", "300 мм — полка", "2,5 м x 10", "2400 Балка",
            "", "500\t2\tСтойка\tсталь", "650;3;Ригель", "полка без длины", "700\tмного",
            "1200 монтаж", "2мх3 хлыст", "10' полка", "400\t1\tВерх\tхром");

        // The blank line yields no entry, so 14 inputs give 13 lines and every index after it
        // shifts down by one. A column row without a material gets "default".
        var lines = PartTextParser.Parse(text, LengthUnit.Millimetre);

        Assert.Equal(13, lines.Count);
        Assert.Equal((1200m, 4, (string?)null), Describe(lines[0]));
        Assert.Equal((1200m, 4, (string?)null), Describe(lines[1]));
        Assert.Equal((300m, 1, "полка"), Describe(lines[2]));
        Assert.Equal((2500m, 10, (string?)null), Describe(lines[3]));
        Assert.Equal((2400m, 1, "Балка"), Describe(lines[4]));
        Assert.Equal((500m, 2, "Стойка"), Describe(lines[5]));
        Assert.Equal("сталь", lines[5].Part!.MaterialId);
        Assert.Equal((650m, 3, "Ригель"), Describe(lines[6]));
        Assert.Equal("default", lines[6].Part!.MaterialId);
        // Bad lines stay in the result with their error and source text instead of being dropped.
        // Entry 8 is the tab row whose quantity is not a number.
        Assert.Equal(ParseError.NoLength, lines[7].Error);
        Assert.Equal("полка без длины", lines[7].Source);
        Assert.Equal(ParseError.InvalidQuantity, lines[8].Error);
        // A label's first letters are no unit, the Cyrillic "х" is a times sign only between a
        // length and a quantity, and the apostrophe is feet.
        Assert.Equal((1200m, 1, "монтаж"), Describe(lines[9]));
        Assert.Equal((2000m, 3, "хлыст"), Describe(lines[10]));
        // Ten feet is 10 × 304.8 = 3048 mm.
        Assert.Equal((3048m, 1, "полка"), Describe(lines[11]));
        Assert.Equal((400m, 1, "Верх"), Describe(lines[12]));
        Assert.Equal("хром", lines[12].Part!.MaterialId);
    }

    /// <summary>
    /// Fails with the source text as the message when a line is invalid. Otherwise it flattens the
    /// part to millimetres, quantity and label for tuple comparison.
    /// </summary>
    private static (decimal, int, string?) Describe(ParsedLine line)
    {
        Assert.True(line.IsValid, line.Source);
        return (line.Part!.Length.Millimetres, line.Part.Quantity, line.Part.Label);
    }
}
