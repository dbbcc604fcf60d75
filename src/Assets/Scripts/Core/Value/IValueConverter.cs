/// <summary>
/// Two-way conversion between T and TR; ValueConverter builds instances from a pair of delegates,
/// one for each direction.
/// </summary>
public interface IValueConverter<T, TR>
{
    TR Convert(T value);
    T ConvertBack(TR value);
}

public static class ValueConverter
{
    public static IValueConverter<T, TR> Create<T, TR>(Func<T, TR> convert, Func<TR, T> convertBack)
    {
        return new DelegateConverter<T, TR>(convert, convertBack);
    }

    /// <summary>
    /// Identity in both directions; each call builds a new instance.
    /// </summary>
    public static IValueConverter<T, T> Nop<T>()
    {
        return new DelegateConverter<T, T>(x => x, x => x);
    }

    /// <summary>
    /// Calls the two delegates as given; nothing checks that ConvertBack undoes Convert.
    /// </summary>
    class DelegateConverter<T, TR> : IValueConverter<T, TR>
    {
        private readonly Func<T, TR> convert;
        private readonly Func<TR, T> convertBack;

        public DelegateConverter(Func<T, TR> convert, Func<TR, T> convertBack)
        {
            this.convert = convert;
            this.convertBack = convertBack;
        }

        public TR Convert(T value) { return convert(value); }
        public T ConvertBack(TR value) { return convertBack(value); }
    }
}
