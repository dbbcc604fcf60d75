// Stand-in for UniRx's ReactiveCollection and ReactiveDictionary: collections that notify adds, removes, replaces, moves and resets.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    /// <summary>
    /// These event structs override neither ToString nor Equals here, so printing one gives only
    /// its type name, unlike UniRx's, which print the index and value.
    /// </summary>
    public struct CollectionAddEvent<T> { public int Index { get; } public T Value { get; } public CollectionAddEvent(int index, T value) { Index = index; Value = value; } }
    public struct CollectionRemoveEvent<T> { public int Index { get; } public T Value { get; } public CollectionRemoveEvent(int index, T value) { Index = index; Value = value; } }
    public struct CollectionMoveEvent<T> { public int OldIndex { get; } public int NewIndex { get; } public T Value { get; } public CollectionMoveEvent(int oldIndex, int newIndex, T value) { OldIndex = oldIndex; NewIndex = newIndex; Value = value; } }
    public struct CollectionReplaceEvent<T> { public int Index { get; } public T OldValue { get; } public T NewValue { get; } public CollectionReplaceEvent(int index, T oldValue, T newValue) { Index = index; OldValue = oldValue; NewValue = newValue; } }

    public interface IReadOnlyReactiveCollection<T> : IEnumerable<T>
    {
        int Count { get; }
        T this[int index] { get; }
        IObservable<CollectionAddEvent<T>> ObserveAdd();
        IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false);
        IObservable<CollectionMoveEvent<T>> ObserveMove();
        IObservable<CollectionRemoveEvent<T>> ObserveRemove();
        IObservable<CollectionReplaceEvent<T>> ObserveReplace();
        IObservable<Unit> ObserveReset();
    }

    public interface IReactiveCollection<T> : IList<T>, IReadOnlyReactiveCollection<T>
    {
        new int Count { get; }
        new T this[int index] { get; set; }
        void Move(int oldIndex, int newIndex);
    }

    /// <summary>Subjects made on first use; after Dispose the streams are empty.</summary>
    sealed class Notifier<T>
    {
        Subject<T> subject;
        public void OnNext(T value) { subject?.OnNext(value); }
        public IObservable<T> Observe(bool disposed) { return disposed ? Rx.Empty<T>() : (subject ?? (subject = new Subject<T>())); }
        public void Dispose() { if (subject == null) return; subject.OnCompleted(); subject.Dispose(); subject = null; }
    }

    public class ReactiveCollection<T> : Collection<T>, IReactiveCollection<T>, IDisposable
    {
        bool isDisposed;
        readonly Notifier<CollectionAddEvent<T>> added = new Notifier<CollectionAddEvent<T>>();
        readonly Notifier<CollectionRemoveEvent<T>> removed = new Notifier<CollectionRemoveEvent<T>>();
        readonly Notifier<CollectionMoveEvent<T>> moved = new Notifier<CollectionMoveEvent<T>>();
        readonly Notifier<CollectionReplaceEvent<T>> replaced = new Notifier<CollectionReplaceEvent<T>>();
        readonly Notifier<Unit> reset = new Notifier<Unit>();
        readonly Notifier<int> countChanged = new Notifier<int>();

        public ReactiveCollection() { }
        public ReactiveCollection(IEnumerable<T> collection) { foreach (var item in collection) Add(item); }
        public ReactiveCollection(List<T> list) : base(new List<T>(list)) { }

        protected override void ClearItems()
        {
            int before = Count;
            base.ClearItems();
            reset.OnNext(Unit.Default);
            if (before > 0) countChanged.OnNext(Count);
        }
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            added.OnNext(new CollectionAddEvent<T>(index, item));
            countChanged.OnNext(Count);
        }
        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            removed.OnNext(new CollectionRemoveEvent<T>(index, old));
            countChanged.OnNext(Count);
        }
        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            replaced.OnNext(new CollectionReplaceEvent<T>(index, old, item));
        }
        public void Move(int oldIndex, int newIndex)
        {
            var item = this[oldIndex];
            base.RemoveItem(oldIndex);
            base.InsertItem(newIndex, item);
            moved.OnNext(new CollectionMoveEvent<T>(oldIndex, newIndex, item));
        }

        public IObservable<CollectionAddEvent<T>> ObserveAdd() { return added.Observe(isDisposed); }
        public IObservable<CollectionRemoveEvent<T>> ObserveRemove() { return removed.Observe(isDisposed); }
        public IObservable<CollectionMoveEvent<T>> ObserveMove() { return moved.Observe(isDisposed); }
        public IObservable<CollectionReplaceEvent<T>> ObserveReplace() { return replaced.Observe(isDisposed); }
        public IObservable<Unit> ObserveReset() { return reset.Observe(isDisposed); }
        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false)
        {
            var changes = countChanged.Observe(isDisposed);
            return notifyCurrentCount ? Rx.Defer(() => Rx.StartWith(changes, Count)) : changes;
        }

        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed) return;
            isDisposed = true;
            added.Dispose(); removed.Dispose(); moved.Dispose(); replaced.Dispose(); reset.Dispose(); countChanged.Dispose();
        }
    }

    /// <summary>
    /// As with the collection events, no ToString is overridden here, unlike UniRx's dictionary
    /// events, which print the key and value.
    /// </summary>
    public struct DictionaryAddEvent<TKey, TValue> { public TKey Key { get; } public TValue Value { get; } public DictionaryAddEvent(TKey key, TValue value) { Key = key; Value = value; } }
    public struct DictionaryRemoveEvent<TKey, TValue> { public TKey Key { get; } public TValue Value { get; } public DictionaryRemoveEvent(TKey key, TValue value) { Key = key; Value = value; } }
    public struct DictionaryReplaceEvent<TKey, TValue> { public TKey Key { get; } public TValue OldValue { get; } public TValue NewValue { get; } public DictionaryReplaceEvent(TKey key, TValue oldValue, TValue newValue) { Key = key; OldValue = oldValue; NewValue = newValue; } }

    public interface IReadOnlyReactiveDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        int Count { get; }
        TValue this[TKey key] { get; }
        bool ContainsKey(TKey key);
        bool TryGetValue(TKey key, out TValue value);
        IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd();
        IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false);
        IObservable<DictionaryRemoveEvent<TKey, TValue>> ObserveRemove();
        IObservable<DictionaryReplaceEvent<TKey, TValue>> ObserveReplace();
        IObservable<Unit> ObserveReset();
    }

    public interface IReactiveDictionary<TKey, TValue> : IReadOnlyReactiveDictionary<TKey, TValue>, IDictionary<TKey, TValue>
    {
        new int Count { get; }
        new TValue this[TKey key] { get; set; }
        new bool ContainsKey(TKey key);
        new bool TryGetValue(TKey key, out TValue value);
    }

    public class ReactiveDictionary<TKey, TValue> : IReactiveDictionary<TKey, TValue>, IDisposable
    {
        readonly Dictionary<TKey, TValue> inner;
        bool isDisposed;
        readonly Notifier<DictionaryAddEvent<TKey, TValue>> added = new Notifier<DictionaryAddEvent<TKey, TValue>>();
        readonly Notifier<DictionaryRemoveEvent<TKey, TValue>> removed = new Notifier<DictionaryRemoveEvent<TKey, TValue>>();
        readonly Notifier<DictionaryReplaceEvent<TKey, TValue>> replaced = new Notifier<DictionaryReplaceEvent<TKey, TValue>>();
        readonly Notifier<Unit> reset = new Notifier<Unit>();
        readonly Notifier<int> countChanged = new Notifier<int>();

        /// <summary>
        /// Unlike UniRx, no constructor takes an IEqualityComparer&lt;TKey&gt;, so a new dictionary
        /// always compares keys with the default equality.
        /// </summary>
        public ReactiveDictionary() { inner = new Dictionary<TKey, TValue>(); }
        /// <summary>Wraps the given dictionary (no copy), as UniRx does.</summary>
        public ReactiveDictionary(Dictionary<TKey, TValue> innerDictionary) { inner = innerDictionary; }

        public TValue this[TKey key]
        {
            get { return inner[key]; }
            set
            {
                if (inner.TryGetValue(key, out var old)) { inner[key] = value; replaced.OnNext(new DictionaryReplaceEvent<TKey, TValue>(key, old, value)); }
                else { inner[key] = value; added.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value)); countChanged.OnNext(Count); }
            }
        }
        public int Count { get { return inner.Count; } }
        public ICollection<TKey> Keys { get { return inner.Keys; } }
        public ICollection<TValue> Values { get { return inner.Values; } }
        public bool ContainsKey(TKey key) { return inner.ContainsKey(key); }
        public bool TryGetValue(TKey key, out TValue value) { return inner.TryGetValue(key, out value); }
        public void Add(TKey key, TValue value)
        {
            inner.Add(key, value);
            added.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value));
            countChanged.OnNext(Count);
        }
        public bool Remove(TKey key)
        {
            if (!inner.TryGetValue(key, out var old)) return false;
            inner.Remove(key);
            removed.OnNext(new DictionaryRemoveEvent<TKey, TValue>(key, old));
            countChanged.OnNext(Count);
            return true;
        }
        public void Clear()
        {
            int before = Count;
            inner.Clear();
            reset.OnNext(Unit.Default);
            if (before > 0) countChanged.OnNext(Count);
        }
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return inner.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly { get { return false; } }
        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) { Add(item.Key, item.Value); }
        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) { return ((ICollection<KeyValuePair<TKey, TValue>>)inner).Contains(item); }
        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int index) { ((ICollection<KeyValuePair<TKey, TValue>>)inner).CopyTo(array, index); }
        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) { return ((ICollection<KeyValuePair<TKey, TValue>>)inner).Contains(item) && Remove(item.Key); }

        public IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd() { return added.Observe(isDisposed); }
        public IObservable<DictionaryRemoveEvent<TKey, TValue>> ObserveRemove() { return removed.Observe(isDisposed); }
        public IObservable<DictionaryReplaceEvent<TKey, TValue>> ObserveReplace() { return replaced.Observe(isDisposed); }
        public IObservable<Unit> ObserveReset() { return reset.Observe(isDisposed); }
        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false)
        {
            var changes = countChanged.Observe(isDisposed);
            return notifyCurrentCount ? Rx.Defer(() => Rx.StartWith(changes, Count)) : changes;
        }

        public void Dispose()
        {
            if (isDisposed) return;
            isDisposed = true;
            added.Dispose(); removed.Dispose(); replaced.Dispose(); reset.Dispose(); countChanged.Dispose();
        }
    }

    /// <summary>
    /// Only the dictionary conversion is here; UniRx also has ToReactiveCollection, which turns any
    /// IEnumerable&lt;T&gt; into a ReactiveCollection&lt;T&gt;.
    /// </summary>
    public static class ReactiveCollectionExtensions
    {
        public static ReactiveDictionary<TKey, TValue> ToReactiveDictionary<TKey, TValue>(this Dictionary<TKey, TValue> dictionary) { return new ReactiveDictionary<TKey, TValue>(dictionary); }
    }
}
