using System.Collections.Generic;
using System.Linq;
using UniRx;

public static class StableCompositeDisposableReverse
{
    public static ICancelable Create(IDisposable disposable1, IDisposable disposable2)
    {
        return Create(new[] { disposable1, disposable2 });
    }

    public static ICancelable Create(IEnumerable<IDisposable> disposables)
    {
        return new ReverseDisposable(disposables);
    }

    class ReverseDisposable : ICancelable
    {
        private IEnumerable<IDisposable> disposables;

        public ReverseDisposable(IEnumerable<IDisposable> disposables)
        {
            this.disposables = disposables;
        }

        public bool IsDisposed
        {
            get { return disposables == null; }
        }

        public void Dispose()
        {
            var ds = disposables;
            disposables = null;
            if (ds == null) return;
            foreach (var d in ds.Reverse().ToArray())
            {
                d.Dispose();
            }
        }
    }
}
