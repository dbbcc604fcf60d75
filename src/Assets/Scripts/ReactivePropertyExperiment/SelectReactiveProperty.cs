/*
 * Two-way projected view of a reactive property that stores no value of its own. Reads convert the
 * source's current value, writes convert back and assign to the source, and each subscriber gets
 * the source's notifications mapped through Convert. The extension overloads differ only in where
 * the converter comes from.
 */
using System;
using UniRx;

public static class SelectReactivePropertyExtensions
{
    class SelectReactivePropertyImpl<T, TR> : IReactiveProperty<TR>
    {
        IReactiveProperty<T> source;
        IValueConverter<T, TR> converter;

        public SelectReactivePropertyImpl(IReactiveProperty<T> source, IValueConverter<T, TR> converter)
        {
            this.source = source;
            this.converter = converter;
        }

        public TR Value
        {
            get
            {
                // Convert runs on every read; with an int to string converter and a source holding
                // 5, each read builds "5" anew.
                return converter.Convert(source.Value);
            }

            set
            {
                // With that converter, setting "7" stores ConvertBack("7") into the source, whose
                // own notifications then reach subscribers.
                source.Value = converter.ConvertBack(value);
            }
        }

        public bool HasValue
        {
            get { return source.HasValue; }
        }

        public IDisposable Subscribe(IObserver<TR> observer)
        {
            // Each subscription gets its own Select over the source, so Convert runs once per
            // subscriber for each notification.
            return source.Select(x => converter.Convert(x)).Subscribe(observer);
        }

        public override string ToString()
        {
            return source.ToString();
        }
    }

    public static IReactiveProperty<TR> SelectReactiveProperty<T, TR>(this IReactiveProperty<T> source, Func<T, TR> convert, Func<TR, T> convertBack)
    {
        return new SelectReactivePropertyImpl<T, TR>(source, ValueConverter.Create<T, TR>(convert, convertBack));
    }

    public static IReactiveProperty<TR> SelectReactiveProperty<T, TR>(this IReactiveProperty<T> source, IValueConverter<T, TR> converter)
    {
        return new SelectReactivePropertyImpl<T, TR>(source, converter);
    }

    public static IReactiveProperty<TR> SelectReactiveProperty<T, TR>(this IReactiveProperty<T> source, System.IServiceProvider services)
    {
        var converter = (IValueConverter<T, TR>)services.GetService(typeof(IValueConverter<T, TR>));
        if (converter == null)
        {
            throw new InvalidOperationException("IValueConverter<T, TR> does not exists in the services.");
        }
        return new SelectReactivePropertyImpl<T, TR>(source, converter);
    }
}
