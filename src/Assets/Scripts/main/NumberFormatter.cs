/*
 * Formats non-negative integers into short display strings. Up to three digits are shown as they
 * are. Longer values get a two-letter unit per factor of 1000 with up to two decimals, and
 * scientific notation beyond the last unit. Both overloads reject negatives and share Format,
 * which builds each result in one static StringBuilder under a lock.
 */
using System.Linq;
using System.Text;
using ScottGarland;

public static class NumberFormatter
{
  private static readonly string[] units = new[]{
      "AA", "BB", "CC", "DD", "EE", "FF", "GG", "HH", "II",
      "JJ", "KK", "LL", "MM", "NN", "OO", "PP", "QQ", "RR",
      "SS", "TT", "UU", "VV", "WW", "XX", "YY", "ZZ",
  };
  private static readonly StringBuilder sharedBuffer = new StringBuilder();

  public static string ToString(int value)
  {
    if(value < 0)
      throw new System.ArgumentOutOfRangeException("value", "value < 0");
    return Format(value.ToString());
  }

  public static string ToString(BigInteger value)
  {
    if(value < 0)
      throw new System.ArgumentOutOfRangeException("value", "value < 0");
    return Format(value.ToString());
  }

  private static string Format(string s)
  {
    if(s.Length <= 3)
      return s;

    // Example: 1234567 has 7 digits, so iUnit = 6/3 - 1 = 1 (BB), len = 1, giving 1.23BB; 1000
    // gives iUnit 0, fraction 00 trimmed away, so 1AA. Extra digits are dropped, not rounded.
    var iUnit = (s.Length - 1) / 3 - 1;
    if(iUnit < units.Length)
    {
      var len = s.Length - (iUnit + 1) * 3;
      var value = s.Substring(0, len);
      var fraction = s.Substring(len, 2).TrimEnd('0');
      var unit = units[iUnit];
      lock(sharedBuffer)
      {
        sharedBuffer.Length = 0;
        sharedBuffer.Append(value);
        if(fraction.Length > 0)
        {
          sharedBuffer.Append('.');
          sharedBuffer.Append(fraction);
        }
        sharedBuffer.Append(unit);
        return sharedBuffer.ToString();
      }
    }
    else
    {
      // Reached at 82 or more digits: first digit, up to two decimals, then E+ and the digit count
      // minus one.
      var value = s[0];
      var fraction = s.Substring(1, System.Math.Min(s.Length - 1, 2)).TrimEnd('0');
      lock(sharedBuffer)
      {
        sharedBuffer.Length = 0;
        sharedBuffer.Append(value);
        if(fraction.Length > 0)
        {
          sharedBuffer.Append('.');
          sharedBuffer.Append(fraction);
        }
        sharedBuffer.Append("E+");
        sharedBuffer.Append(s.Length - 1);
        return sharedBuffer.ToString();
      }
    }
  }
}
