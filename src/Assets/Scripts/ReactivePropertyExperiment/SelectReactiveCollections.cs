/*
 * Builds collections of converted elements over a source list. SelectReadOnlyReactiveCollection
 * keeps its own ReactiveCollection of converted items in step with a reactive source by replaying
 * each add, move, remove, replace and reset at the same index. It exposes the inner collection's
 * events and rejects writes. SelectReactiveCollection runs the other way: it is a writable
 * ReactiveCollection seeded from a plain list, and every change made to it is written back into
 * that list through ConvertBack. The extension overloads differ only in how the converter is
 * obtained.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;

public static partial class SelectReactiveCollectionExtensions
{
    public static ReactiveCollection<T> SelectReactiveCollection<T>(this IList<T> source)
    {
        // Identity case: the converter from ValueConverter.Nop is used with T on both sides,
        // giving a ReactiveCollection whose edits propagate to the given list.
        return new Operators.SelectReactiveCollection<T, T>(source, ValueConverter.Nop<T>());
    }

    public static ReactiveCollection<TR> SelectReactiveCollection<T, TR>(this IList<T> source,
                    Func<T, TR> convert, Func<TR, T> convertBack)
    {
        return new Operators.SelectReactiveCollection<T, TR>(source,
            ValueConverter.Create<T, TR>(convert, convertBack));
    }

    public static ReactiveCollection<TR> SelectReactiveCollection<T, TR>(this IList<T> source,
                    IValueConverter<T, TR> converter)
    {
        return new Operators.SelectReactiveCollection<T, TR>(source, converter);
    }

    public static ReactiveCollection<TR> SelectReactiveCollection<T, TR>(this IList<T> source,
                    System.IServiceProvider services)
    {
        // Same lookup rule as the read-only overload: a missing converter throws
        // InvalidOperationException.
        var converter = (IValueConverter<T, TR>)services.GetService(typeof(IValueConverter<T, TR>));
        if (converter == null)
        {
            throw new InvalidOperationException("IValueConverter<T, TR> does not exists in the services.");
        }
        return new Operators.SelectReactiveCollection<T, TR>(source, converter);
    }

    static class Operators
    {
        public class SelectReadOnlyReactiveCollection<T, TR>
            : IReadOnlyReactiveCollection<TR>, IDisposable
        {
            IDisposable addConnection;
            IDisposable moveConnection;
            IDisposable removeConnection;
            IDisposable replaceConnection;
            IDisposable resetConnection;

            /// <summary>
            /// Holds the converted items, and all reads and observe calls are served from here.
            /// Index positions match the source only while every source change has been replayed.
            /// </summary>
            ReactiveCollection<TR> inner = new ReactiveCollection<TR>();

            public SelectReadOnlyReactiveCollection(IReadOnlyReactiveCollection<T> source, Func<T, TR> convert)
            {
                // Existing items are copied before subscribing; only changes after this point
                // arrive through the observers below.
                foreach (var item in source)
                {
                    inner.Add(convert(item));
                }

                addConnection = source.ObserveAdd().Subscribe(e => inner.Insert(e.Index, convert(e.Value)));
                moveConnection = source.ObserveMove().Subscribe(e =>
                {
                    // A move is done as remove then insert. With [a, b, c], moving 0 to 2 removes
                    // a, giving [b, c], then inserts at 2, giving [b, c, a]. The converted value
                    // already held is reused, so convert is not called again.
                    var value = inner[e.OldIndex];
                    inner.RemoveAt(e.OldIndex);
                    inner.Insert(e.NewIndex, value);
                });
                removeConnection = source.ObserveRemove().Subscribe(e => inner.RemoveAt(e.Index));
                replaceConnection = source.ObserveReplace().Subscribe(e => inner[e.Index] = convert(e.NewValue));
                // Reset only clears; items the source holds after a reset are not copied in again.
                resetConnection = source.ObserveReset().Subscribe(_ => inner.Clear());
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public TR this[int index]
            {
                get
                {
                    return inner[index];
                }
                // Writes are rejected, so this collection changes only through the source.
                set
                {
                    throw new NotSupportedException();
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return true;
                }
            }

            public int Count
            {
                get
                {
                    return inner.Count;
                }
            }

            public IEnumerator<TR> GetEnumerator()
            {
                foreach (TR item in this.inner)
                {
                    yield return item;
                }
            }

            public bool Contains(TR item)
            {
                return this.inner.Contains(item);
            }

            public int IndexOf(TR item)
            {
                return this.inner.IndexOf(item);
            }

            public void CopyTo(TR[] array, int arrayIndex)
            {
                this.inner.CopyTo(array, arrayIndex);
            }

            /// <summary>
            /// Subscribers see events carrying converted values, raised by the inner collection as
            /// it replays source changes.
            /// </summary>
            public IObservable<CollectionAddEvent<TR>> ObserveAdd()
            {
                return this.inner.ObserveAdd();
            }

            public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false)
            {
                return this.inner.ObserveCountChanged(notifyCurrentCount);
            }

            public IObservable<CollectionMoveEvent<TR>> ObserveMove()
            {
                return this.inner.ObserveMove();
            }

            public IObservable<CollectionRemoveEvent<TR>> ObserveRemove()
            {
                return this.inner.ObserveRemove();
            }

            public IObservable<CollectionReplaceEvent<TR>> ObserveReplace()
            {
                return this.inner.ObserveReplace();
            }

            public IObservable<Unit> ObserveReset()
            {
                return this.inner.ObserveReset();
            }

            public void Add(TR item)
            {
                throw new NotSupportedException();
            }

            public void Insert(int index, TR item)
            {
                throw new NotSupportedException();
            }

            public bool Remove(TR item)
            {
                throw new NotSupportedException();
            }

            public void RemoveAt(int index)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            bool isDisposed;

            /// <summary>
            /// Disposing stops following the source; the inner collection keeps whatever it held.
            /// </summary>
            public void Dispose()
            {
                if (isDisposed) return;
                isDisposed = true;

                addConnection.Dispose();
                addConnection = null;
                moveConnection.Dispose();
                moveConnection = null;
                removeConnection.Dispose();
                removeConnection = null;
                replaceConnection.Dispose();
                replaceConnection = null;
                resetConnection.Dispose();
                resetConnection = null;
            }
        }

        public class SelectReactiveCollection<T, TR> : ReactiveCollection<TR>
        {
            public SelectReactiveCollection(IList<T> source, IValueConverter<T, TR> converter)
            {
                // Seeding happens before the subscriptions below exist, so these initial adds are
                // not written back into source.
                foreach (var item in source)
                {
                    this.Add(converter.Convert(item));
                }

                // From here on, each change to this collection is mirrored into source by index;
                // changes made directly to source are not seen here.
                this.ObserveAdd().Subscribe(e => source.Insert(e.Index, converter.ConvertBack(e.Value)));
                this.ObserveMove().Subscribe(e =>
                {
                    // A move reorders source's own element instead of converting the moved value
                    // back.
                    var value = source[e.OldIndex];
                    source.RemoveAt(e.OldIndex);
                    source.Insert(e.NewIndex, value);
                });
                this.ObserveRemove().Subscribe(e => source.RemoveAt(e.Index));
                this.ObserveReplace().Subscribe(e => source[e.Index] = converter.ConvertBack(e.NewValue));
                this.ObserveReset().Subscribe(_ => source.Clear());
            }
        }
    }
}
