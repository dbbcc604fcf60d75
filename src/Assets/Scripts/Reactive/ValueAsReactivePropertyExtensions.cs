/*
 * Exposes one key of a UniRx reactive dictionary as an observable property. Each wrapper seeds an
 * inner ReactiveProperty from the key's current entry, then listens to the dictionary's reset,
 * add, remove and replace streams. It filters those events by key and pushes the new value, or a
 * fallback, into that property, which is what subscribers observe. The writable variant also
 * routes assignments back into the dictionary, and the contains-key variant tracks presence as a
 * bool. Callers own the returned objects and must Dispose them to detach from the dictionary.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UniRx;

public static class ValueAsReactivePropertyExtensions
{
    /// <summary>
    /// Read-only wrapper: the inner ReactiveProperty backs both Value and subscribers, and only the
    /// dictionary handlers set up in the constructor write to it.
    /// </summary>
    class ValueAsReadOnlyReactivePropertyImpl<TKey, TValue> : IDisposable, IValueAsReadOnlyReactiveProperty<TValue>
    {
        /// <summary>
        /// When non-null, the factory takes precedence over defaultValue and is called again on
        /// every reset or matching removal. A factory that returns a new object therefore yields a
        /// fresh instance each time.
        /// </summary>
        readonly System.Func<TValue> defaultValueFactory;
        readonly TValue defaultValue;
        readonly ReactiveProperty<TValue> property;
        
        /// <summary>
        /// These subscriptions hold the wrapper as handler state, so the dictionary's streams keep
        /// it referenced until Dispose releases them.
        /// </summary>
        IDisposable resetConnection;
        IDisposable addConnection;
        IDisposable removeConnection;
        IDisposable replaceConnection;
        /// <summary>
        /// Set once by Dispose; afterwards Subscribe completes new observers at once instead of
        /// attaching them.
        /// </summary>
        bool isDisposed;

        public ValueAsReadOnlyReactivePropertyImpl(IReadOnlyReactiveDictionary<TKey, TValue> source, TKey key, System.Func<TValue> defaultValueFactory, TValue defaultValue)
        {
            this.defaultValueFactory = defaultValueFactory;
            this.defaultValue=defaultValue;
            
            // Seeds the property from the current entry. A missing key falls back to the factory
            // result, or to defaultValue when no factory is given, and the dictionary is not
            // written.
            TValue initialValue;
            if (source.TryGetValue(key, out initialValue))
            {
                property = new ReactiveProperty<TValue>(initialValue);
            }
            else
            {
                property = new ReactiveProperty<TValue>((defaultValueFactory == null) ? defaultValue : defaultValueFactory());
            }

            // A reset clears the whole dictionary, so no key check is needed and the property
            // drops back to the fallback. Handlers receive the wrapper and key as state arguments
            // instead of capturing them.
            resetConnection = source.ObserveReset().SubscribeWithState(this, (e, this_) =>
            {
                this_.property.Value = (this_.defaultValueFactory == null) ? this_.defaultValue : this_.defaultValueFactory();
            });

            // Example with key "gold" and defaultValue 0: Add("gold", 5) sets 5, a replace to 8
            // sets 8, and Remove sets 0. Events for any other key are ignored.
            addConnection = source.ObserveAdd().SubscribeWithState2(this, key, (e, this_, k) =>
            {
                // Keys are matched with EqualityComparer<TKey>.Default, which for string keys
                // means an ordinal, case-sensitive comparison.
                if (EqualityComparer<TKey>.Default.Equals(e.Key, k))
                {
                    this_.property.Value = e.Value;
                }
            });

            removeConnection = source.ObserveRemove().SubscribeWithState2(this, key, (e, this_, k) =>
            {
                if (EqualityComparer<TKey>.Default.Equals(e.Key, k))
                {
                    this_.property.Value = (this_.defaultValueFactory == null) ? this_.defaultValue : this_.defaultValueFactory();
                }
            });

            replaceConnection = source.ObserveReplace().SubscribeWithState2(this, key, (e, this_, k) =>
            {
                if (EqualityComparer<TKey>.Default.Equals(e.Key, k))
                {
                    this_.property.Value = e.NewValue;
                }
            });
        }

        /// <summary>
        /// Reads the cached inner property rather than the dictionary, so it reflects the last
        /// event handled.
        /// </summary>
        public TValue Value { get { return property.Value; } }

        public bool HasValue
        {
            get { return property.HasValue; }
        }

        /// <summary>
        /// UniRx's ReactiveProperty pushes its current value to each new subscriber, so observers
        /// get the key's present value right away and afterwards only changes.
        /// </summary>
        public IDisposable Subscribe(IObserver<TValue> observer)
        {
            if (isDisposed)
            {
                observer.OnCompleted();
                return Disposable.Empty;
            }

            return property.Subscribe(observer);
        }

        /// <summary>
        /// A second call returns early. The inner property is disposed first, then every dictionary
        /// subscription, which stops further updates from the source.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed) return;
            isDisposed = true;

            property.Dispose();
            
            resetConnection.Dispose(); resetConnection = null;
            addConnection.Dispose(); addConnection = null;
            removeConnection.Dispose(); removeConnection = null;
            replaceConnection.Dispose(); replaceConnection = null;
        }

        public override string ToString()
        {
            return property.ToString();
        }
    }

    /// <summary>
    /// Without a default, the fallback is default(TValue), for example 0 for int or null for
    /// reference types.
    /// </summary>
    public static IValueAsReadOnlyReactiveProperty<TValue> ValueAsReadOnlyReactiveProperty<TKey, TValue>(this IReadOnlyReactiveDictionary<TKey, TValue> source, TKey key)
    {
        return new ValueAsReadOnlyReactivePropertyImpl<TKey, TValue>(source, key, null, default(TValue));
    }

    /// <summary>
    /// The given defaultValue is stored once and reused unchanged on every reset or removal.
    /// </summary>
    public static IValueAsReadOnlyReactiveProperty<TValue> ValueAsReadOnlyReactiveProperty<TKey, TValue>(this IReadOnlyReactiveDictionary<TKey, TValue> source, TKey key, TValue defaultValue)
    {
        return new ValueAsReadOnlyReactivePropertyImpl<TKey, TValue>(source, key, null, defaultValue);
    }

    /// <summary>
    /// A null factory behaves like the defaultValue overload with default(TValue).
    /// </summary>
    public static IValueAsReadOnlyReactiveProperty<TValue> ValueAsReadOnlyReactiveProperty<TKey, TValue>(this IReadOnlyReactiveDictionary<TKey, TValue> source, TKey key, System.Func<TValue> defaultValueFactory)
    {
        return new ValueAsReadOnlyReactivePropertyImpl<TKey, TValue>(source, key, defaultValueFactory, default(TValue));
    }

    /// <summary>
    /// Writable twin of the read-only wrapper, with the same seeding and event handling plus a
    /// setter that writes through to the dictionary.
    /// </summary>
    class ValueAsReactivePropertyImpl<TKey, TValue> : IDisposable, IValueAsReactiveProperty<TValue>
    {
        /// <summary>
        /// Kept so the Value setter can assign source[key]; the read-only variant needs neither
        /// field.
        /// </summary>
        readonly IReactiveDictionary<TKey, TValue> source;
        readonly TKey key;
        readonly System.Func<TValue> defaultValueFactory;
        readonly TValue defaultValue;
        readonly ReactiveProperty<TValue> property;
        
        IDisposable resetConnection;
        IDisposable addConnection;
        IDisposable removeConnection;
        IDisposable replaceConnection;
        /// <summary>
        /// Once set, Subscribe completes new observers immediately and Value assignments are
        /// ignored.
        /// </summary>
        bool isDisposed;

        public ValueAsReactivePropertyImpl(IReactiveDictionary<TKey, TValue> source, TKey key, System.Func<TValue> defaultValueFactory, TValue defaultValue)
        {
            this.source = source;
            this.key = key;
            this.defaultValueFactory = defaultValueFactory;
            this.defaultValue=defaultValue;

            TValue initialValue;
            if (source.TryGetValue(key, out initialValue))
            {
                property = new ReactiveProperty<TValue>(initialValue);
            }
            else
            {
                // For a missing key the factory result is used if a factory was given, else
                // defaultValue; nothing is added to the dictionary.
                property = new ReactiveProperty<TValue>((defaultValueFactory == null) ? defaultValue : defaultValueFactory());
            }

            // These handlers mirror the read-only variant: a reset or a matching remove restores
            // the fallback, and a matching add or replace copies the new value.
            resetConnection = source.ObserveReset().SubscribeWithState(this, (e, this_) =>
            {
                this_.property.Value = (this_.defaultValueFactory == null) ? this_.defaultValue : this_.defaultValueFactory();
            });

            addConnection = source.ObserveAdd().SubscribeWithState2(this, key, (e, this_, k) =>
            {
                if (EqualityComparer<TKey>.Default.Equals(e.Key, k))
                {
                    this_.property.Value = e.Value;
                }
            });

            removeConnection = source.ObserveRemove().SubscribeWithState2(this, key, (e, this_, k) =>
            {
                if (EqualityComparer<TKey>.Default.Equals(e.Key, k))
                {
                    this_.property.Value = (this_.defaultValueFactory == null) ? this_.defaultValue : this_.defaultValueFactory();
                }
            });

            replaceConnection = source.ObserveReplace().SubscribeWithState2(this, key, (e, this_, k) =>
            {
                if (EqualityComparer<TKey>.Default.Equals(e.Key, k))
                {
                    this_.property.Value = e.NewValue;
                }
            });
        }

        /// <summary>
        /// The setter never touches the inner property. It assigns source[key], and the new value
        /// reaches subscribers only when the dictionary raises its add or replace event for that
        /// key. After Dispose the assignment is silently skipped.
        /// </summary>
        public TValue Value { get { return property.Value; } set { if (isDisposed) return; source[key] = value; } }

        public bool HasValue
        {
            get { return property.HasValue; }
        }

        public IDisposable Subscribe(IObserver<TValue> observer)
        {
            if (isDisposed)
            {
                observer.OnCompleted();
                return Disposable.Empty;
            }

            return property.Subscribe(observer);
        }

        /// <summary>
        /// Same teardown as the read-only variant; repeated calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed) return;
            isDisposed = true;

            property.Dispose();
            
            resetConnection.Dispose(); resetConnection = null;
            addConnection.Dispose(); addConnection = null;
            removeConnection.Dispose(); removeConnection = null;
            replaceConnection.Dispose(); replaceConnection = null;
        }

        public override string ToString()
        {
            return property.ToString();
        }
    }

    /// <summary>
    /// Writable counterpart of ValueAsReadOnlyReactiveProperty; the result stays subscribed to the
    /// dictionary's event streams until disposed.
    /// </summary>
    public static IValueAsReactiveProperty<TValue> ValueAsReactiveProperty<TKey, TValue>(this IReactiveDictionary<TKey, TValue> source, TKey key)
    {
        return new ValueAsReactivePropertyImpl<TKey, TValue>(source, key, null, default(TValue));
    }

    public static IValueAsReactiveProperty<TValue> ValueAsReactiveProperty<TKey, TValue>(this IReactiveDictionary<TKey, TValue> source, TKey key, TValue defaultValue)
    {
        return new ValueAsReactivePropertyImpl<TKey, TValue>(source, key, null, defaultValue);
    }

    public static IValueAsReactiveProperty<TValue> ValueAsReactiveProperty<TKey, TValue>(this IReactiveDictionary<TKey, TValue> source, TKey key, System.Func<TValue> defaultValueFactory)
    {
        return new ValueAsReactivePropertyImpl<TKey, TValue>(source, key, defaultValueFactory, default(TValue));
    } 

    /// <summary>
    /// Tracks only whether the key is present, as a bool property seeded from ContainsKey.
    /// </summary>
    class ContainsKeyAsReactivePropertyImpl<TKey, TValue> : IDisposable, IContainsKeyAsReactiveProperty
    {
        readonly ReactiveProperty<bool> property;
        
        IDisposable resetConnection;
        IDisposable addConnection;
        IDisposable removeConnection;
        IDisposable replaceConnection;
        bool isDisposed;

        public ContainsKeyAsReactivePropertyImpl(IReadOnlyReactiveDictionary<TKey, TValue> source, TKey key)
        {
            if (source.ContainsKey(key))
            {
                property = new ReactiveProperty<bool>(true);
            }
            else
            {
                property = new ReactiveProperty<bool>(false);
            }

            // These handlers take the ReactiveProperty itself as state, since they need nothing
            // else from the wrapper. A reset always means the key is absent.
            resetConnection = source.ObserveReset().SubscribeWithState(property, (e, prop) =>
            {
                prop.Value = false;
            });

            addConnection = source.ObserveAdd().SubscribeWithState2(property, key, (e, prop, k) =>
            {
                if (EqualityComparer<TKey>.Default.Equals(e.Key, k))
                {
                    prop.Value = true;
                }
            });

            removeConnection = source.ObserveRemove().SubscribeWithState2(property, key, (e, prop, k) =>
            {
                if (EqualityComparer<TKey>.Default.Equals(e.Key, k))
                {
                    prop.Value = false;
                }
            });

            // A replace leaves the key in the dictionary, so presence stays true. Assigning true
            // again raises no notification when the value is already true.
            replaceConnection = source.ObserveReplace().SubscribeWithState2(property, key, (e, prop, k) =>
            {
                if (EqualityComparer<TKey>.Default.Equals(e.Key, k))
                {
                    prop.Value = true;
                }
            });
        }

        public bool Value { get { return property.Value; } }

        public bool HasValue
        {
            get { return property.HasValue; }
        }

        /// <summary>
        /// After disposal, observers are completed immediately instead of receiving the current
        /// presence.
        /// </summary>
        public IDisposable Subscribe(IObserver<bool> observer)
        {
            if (isDisposed)
            {
                observer.OnCompleted();
                return Disposable.Empty;
            }

            return property.Subscribe(observer);
        }

        public void Dispose()
        {
            if (isDisposed) return;
            isDisposed = true;

            property.Dispose();
            
            resetConnection.Dispose(); resetConnection = null;
            addConnection.Dispose(); addConnection = null;
            removeConnection.Dispose(); removeConnection = null;
            replaceConnection.Dispose(); replaceConnection = null;
        }

        public override string ToString()
        {
            return property.ToString();
        }
    }

    /// <summary>
    /// Example: for an empty dictionary the property starts false, becomes true when the key is
    /// added, and turns false again when it is removed or the dictionary is reset.
    /// </summary>
    public static IContainsKeyAsReactiveProperty ContainsKeyAsReactiveProperty<TKey, TValue>(this IReadOnlyReactiveDictionary<TKey, TValue> source, TKey key)
    {
        return new ContainsKeyAsReactivePropertyImpl<TKey, TValue>(source, key);
    } 
}
