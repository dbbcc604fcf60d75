/*
 * Checks the short number display and the expansion of exponent notation into plain digits for
 * BigInteger parsing. The display appends a unit from AA at 1000 up to ZZ at 10^78, then switches
 * to exponent form.
 */
using ScottGarland;

public class FormattingTests
{
    [Theory]
    [InlineData(999, "999")]
    [InlineData(1000, "1AA")]
    [InlineData(1234, "1.23AA")]
    public void NumberFormatterShortensWithUnits(int value, string expected)
    {
        Assert.Equal(expected, NumberFormatter.ToString(value));
    }

    [Fact]
    public void NumberFormatterUsesExponentPastTheLastUnit()
    {
        Assert.Equal("1ZZ", NumberFormatter.ToString(new BigInteger("1" + new string('0', 78))));
        // 15 followed by 80 zeros is 1.5 × 10^81, past ZZ, so it is written in exponent form; a
        // negative value throws.
        Assert.Equal("1.5E+81", NumberFormatter.ToString(new BigInteger("15" + new string('0', 80))));
        Assert.Throws<ArgumentOutOfRangeException>(() => NumberFormatter.ToString(-1));
    }

    [Theory]
    [InlineData("2E+2", "200")]
    [InlineData("1.5E+3", "1500")]
    [InlineData("1.2345E+2", "123.45")]
    [InlineData("0.0E+0", "0")]
    [InlineData("1.5E-1", "0.15")]
    [InlineData("1.23456E+2", "123.456")]
    public void ExpNotationIsExpandedForBigIntegerParsing(string notation, string expected)
    {
        Assert.Equal(expected, ExpNotationHelper.Normalize(notation));
    }
}
