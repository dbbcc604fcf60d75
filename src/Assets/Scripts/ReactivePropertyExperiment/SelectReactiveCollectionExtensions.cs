/*
 * Read-only projections of a reactive collection that take the element conversion as a delegate,
 * as a converter's Convert method, or as a converter found in a service provider. All three
 * overloads build the same one-way mirror.
 */
using System;
using UniRx;

public static partial class SelectReactiveCollectionExtensions
{
    public static IReadOnlyReactiveCollection<TR> SelectReadOnlyReactiveCollection<T, TR>(
                this IReadOnlyReactiveCollection<T> source, Func<T, TR> convert)
    {
        return new Operators.SelectReadOnlyReactiveCollection<T, TR>(source, convert);
    }

    public static IReadOnlyReactiveCollection<TR> SelectReadOnlyReactiveCollection<T, TR>(
                        this IReadOnlyReactiveCollection<T> source, IValueConverter<T, TR> converter)
    {
        return new Operators.SelectReadOnlyReactiveCollection<T, TR>(source, converter.Convert);
    }

    public static IReadOnlyReactiveCollection<TR> SelectReadOnlyReactiveCollection<T, TR>(
                this IReadOnlyReactiveCollection<T> source, System.IServiceProvider services)
    {
        // GetService is asked for the exact closed type IValueConverter<T, TR>; an unregistered
        // converter comes back null and leads to InvalidOperationException. Only Convert is used.
        var converter = (IValueConverter<T, TR>)services.GetService(typeof(IValueConverter<T, TR>));
        if (converter == null)
        {
            throw new InvalidOperationException("IValueConverter<T, TR> does not exists in the services.");
        }
        return new Operators.SelectReadOnlyReactiveCollection<T, TR>(source, converter.Convert);
    }
}
