/*
 * Rewrites a number given as mantissa, 'E' and exponent into plain decimal digits. Decompose turns
 * it into an integer digit string and a power of ten, and Compose writes that pair out without an
 * exponent. For example, "1.50E3" decomposes to "15" and 2, which composes to "1500".
 */
using System;

public static class ExpNotationHelper
{
    public static string Normalize(string s)
    {
        string mantissa;
        int exponent;
        Decompose(s, out mantissa, out exponent);
        return Compose(mantissa, exponent);
    }

    public static string Compose(string mantissa, int exponent)
    {
        // "0", "0.0", "000"
        mantissa = mantissa.TrimStart('0');
        if (mantissa == string.Empty)
        {
            // "0000"
            return "0";
        }
        if (exponent == 0)
        {
            return mantissa;
        }
        if (exponent > 0)
        {
            return mantissa + new string('0', exponent);
        }
        exponent = -exponent;
        // With a negative exponent, the digits are padded with leading zeros so the dot can go
        // before the last -exponent digits: "15" with -4 becomes "00015", then "0.0015".
        mantissa = mantissa.PadLeft(exponent + 1, '0');
        return mantissa.Substring(0, mantissa.Length - exponent) + "." + mantissa.Substring(mantissa.Length - exponent);
    }

    public static void Decompose(string s, out string mantissa, out int exponent)
    {
        // Requires an upper-case 'E'; without one, ss[1] is out of range.
        var ss = s.Split('E');
        exponent = int.Parse(ss[1]);
        if (ss[0].IndexOf('.') != -1) ss[0] = ss[0].TrimEnd('0');
        var dotIndex = ss[0].IndexOf('.');
        mantissa = ss[0];
        int digitCount;
        if (dotIndex != -1)
        {
            var beforeDot = mantissa.Substring(0, dotIndex);
            var afterDot = mantissa.Substring(dotIndex + 1);
            mantissa = beforeDot + afterDot; // "000.0" -> "0000"
            digitCount = mantissa.Length - dotIndex;
        }
        else
        {
            digitCount = 0;
        }
        // digitCount is the number of digits after the dot, less the trailing zeros trimmed here.
        // "1200E0" gives -2, so the exponent becomes 2 with mantissa "12".
        digitCount -= mantissa.Length - mantissa.TrimEnd('0').Length;
        mantissa = mantissa.TrimEnd('0'); // "00000"
        if (mantissa == string.Empty) // "00000"
        {
            mantissa = "0";
        }
        exponent = exponent - digitCount;
    }
}
