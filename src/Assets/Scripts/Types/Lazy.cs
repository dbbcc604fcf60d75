/*
 * Helpers for ILazy<T>. Create(value) wraps a value that is already known. Create(factory) and
 * CreateWithState defer the work until Value is first read, then cache the result and drop the
 * factory so it can be collected. EnsureValue forces that first read.
 */
using System;
public static class Lazy
{
    /// <summary>
    /// evaluates value, and factory will not call another times.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="source"></param>
    public static void EnsureValue<T>(this ILazy<T> source)
    {
        // Reading Value is the whole effect; the result is discarded.
        var value = source.Value;
    }

    public static ILazy<T> Create<T>(T value)
    {
        return new CreateImpl<T>(value);
    }

    public static ILazy<T> Create<T>(Func<T> factory)
    {
        return new CreateImpl_<T>(factory);
    }

    /// <summary>
    /// The state is passed to the factory explicitly rather than captured in a closure.
    /// </summary>
    public static ILazy<T> CreateWithState<T, TS>(TS state, Func<TS, T> factory)
    {
        return new CreateWithStateImpl<T, TS>(state, factory);
    }

    class CreateImpl<T> : ILazy<T>
    {
        private T value;

        public CreateImpl(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get { return this.value; }
        }

        public bool HasValue
        {
            // The value exists from construction, so HasValue is always true.
            get { return true; }
        }

        public override string ToString()
        {
            // A null value prints as "null" instead of throwing.
            return value == null ? "null" : value.ToString();
        }
    }

    class CreateImpl_<T> : ILazy<T>
    {
        private Func<T> factory;
        private T value = default(T);
        private bool hasValue = false;

        public CreateImpl_(Func<T> factory)
        {
            this.factory = factory;
        }

        public T Value
        {
            get
            {
                // The hasValue flag, not a null check, marks evaluation, so a factory that returns
                // null or default still runs only once.
                if (hasValue) return value;

                value = factory();
                hasValue = true;
                // The factory is released after its single call. If the factory throws, hasValue
                // stays false and the next read calls it again.
                factory = null;
                return value;
            }
        }

        public bool HasValue
        {
            get { return hasValue; }
        }

        public override string ToString()
        {
            // Before evaluation ToString returns an empty string without running the factory.
            if (hasValue) return value == null ? "null" : value.ToString();
            else return string.Empty;
        }
    }

    class CreateWithStateImpl<T, TS> : ILazy<T>
    {
        private TS state;
        private Func<TS, T> factory;
        private T value = default(T);
        private bool hasValue = false;

        public CreateWithStateImpl(TS state, Func<TS, T> factory)
        {
            this.state = state;
            this.factory = factory;
        }

        public T Value
        {
            get
            {
                if (hasValue) return value;

                // Same rules as CreateImpl_: one successful call, after which the factory is
                // released and the result cached.
                value = factory(state);
                hasValue = true;
                factory = null;
                return value;
            }
        }

        public bool HasValue
        {
            get { return hasValue; }
        }

        public override string ToString()
        {
            if (hasValue) return value == null ? "null" : value.ToString();
            else return string.Empty;
        }
    }
}
