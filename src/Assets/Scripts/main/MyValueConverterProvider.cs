/*
 * Registry of converters from loosely typed values, such as dictionary entries, to concrete types,
 * with a shared Default instance. The constructor fills a ValueConverterContainer with one
 * converter per target type. GetConverter looks one up by its closed IValueConverter<T, TR> type.
 * Numeric and bool converters go through System.Convert, so strings and other numeric types are
 * accepted; their reverse direction returns the value boxed.
 */
using System;
using ScottGarland;

public class MyValueConverterProvider : IServiceProvider
{
  public static readonly MyValueConverterProvider Default = new MyValueConverterProvider();

  private class StringConverter : IValueConverter<object, string>
  {
    public string Convert(object value)
    {
      // A null input stays null instead of becoming the empty string that Convert.ToString would
      // return.
      if(value == null)
        return null;
      return System.Convert.ToString(value);
    }

    public object ConvertBack(string value)
    {
      return value;
    }
  }

  private class BigIntegerConverter : IValueConverter<object, BigInteger>
  {
    public BigInteger Convert(object value)
    {
      // Expects the string form that ConvertBack writes; any value of another type fails the cast.
      return new BigInteger((string)value);
    }

    public object ConvertBack(BigInteger value)
    {
      return value.ToString();
    }
  }

  private class TimeSpanConverter : IValueConverter<object, TimeSpan>
  {
    public TimeSpan Convert(object value)
    {
      // Accepts either a string TimeSpan.Parse understands, such as 00:01:30, or a boxed long tick
      // count; ConvertBack always writes the tick count.
      string str = value as string;
      if(str != null)
        return TimeSpan.Parse(str);
      return new TimeSpan((long)value);
    }

    public object ConvertBack(TimeSpan value)
    {
      return value.Ticks;
    }
  }

  private class NullableDateTimeConverter : IValueConverter<object, DateTime?>
  {
    public DateTime? Convert(object value)
    {
      // Stored as the long from DateTime.ToBinary, which keeps the Kind; null passes through
      // unchanged in both directions.
      if(value != null)
        return DateTime.FromBinary((long)value);
      return null;
    }

    public object ConvertBack(DateTime? value)
    {
      if(value.HasValue)
        return value.Value.ToBinary();
      return null;
    }
  }

  private class NullableDateTimeOffsetConverter : IValueConverter<object, DateTimeOffset?>
  {
    public DateTimeOffset? Convert(object value)
    {
      // Stored as a file-time long; FromFileTime gives back the instant expressed at the local
      // offset.
      if(value != null)
        return DateTimeOffset.FromFileTime((long)value);
      return null;
    }

    public object ConvertBack(DateTimeOffset? value)
    {
      if(value.HasValue)
        return value.Value.ToFileTime();
      return null;
    }
  }

  private ValueConverterContainer container = new ValueConverterContainer();

  public MyValueConverterProvider()
  {
    container.AddConverter(ValueConverter.Create<object, bool>(
      x => Convert.ToBoolean(x),
      x => x
    ));
    container.AddConverter(ValueConverter.Create<object, int>(
      x => Convert.ToInt32(x),
      x => x
    ));
    container.AddConverter(ValueConverter.Create<object, uint>(
      x => Convert.ToUInt32(x),
      x => x
    ));
    container.AddConverter(ValueConverter.Create<object, long>(
      x => Convert.ToInt64(x),
      x => x
    ));
    container.AddConverter(ValueConverter.Create<object, float>(
      x => Convert.ToSingle(x),
      x => x
    ));
    container.AddConverter(ValueConverter.Create<object, double>(
      x => Convert.ToDouble(x),
      x => x
    ));
    container.AddConverter<object, string>(new StringConverter());
    container.AddConverter<object, BigInteger>(new BigIntegerConverter());
    container.AddConverter<object, TimeSpan>(new TimeSpanConverter());
    container.AddConverter<object, DateTime?>(new NullableDateTimeConverter());
    container.AddConverter<object, DateTimeOffset?>(new NullableDateTimeOffsetConverter());
    container.AddConverter<object, ICondition>(new ConditionConverter());
    container.AddConverter<object, IFormula>(FormulaConverter.Default);
  }

  public IValueConverter<T, TR> GetConverter<T, TR>()
  {
    // The as-cast yields null when no converter for exactly this pair was registered in the
    // constructor.
    return GetService(typeof(IValueConverter<T, TR>)) as IValueConverter<T, TR>;
  }

  public object GetService(Type type)
  {
    return container.GetService(type);
  }
}
