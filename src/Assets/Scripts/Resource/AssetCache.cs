/*
 * Caches Resources assets by path, loading either synchronously or through a per-frame coroutine
 * whose result is stored and then signalled to the caller. Each path has at most one load in
 * flight: starting another load for that path, or calling Abort, disposes the earlier one so it
 * can't overwrite the newer result. After Dispose, pending loads are cancelled and loading or
 * aborting throws ObjectDisposedException, while Get still reads whatever was cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class AssetCache : IDisposable
{
    // 破棄されたらCacheを読みに行かない
    private bool isDisposed = false;

    // Cacheはファイルパスをキーに持つ
    // Value毎に型が異なるのでobject型持ち
    private Dictionary<string, UnityEngine.Object> cache = new Dictionary<string, UnityEngine.Object>();

    // アセットのロード際のDispose解放用
    private Dictionary<string, IDisposable> fetchDisposables = new Dictionary<string, IDisposable>();

    // 指定のパスからAssetを取得する。取得出来ない場合はnull
    public UnityEngine.Object Get(string path)
    {
        UnityEngine.Object asset;
        if (cache.TryGetValue(path, out asset))
        {
            return asset;
        }
        return null;
    }

    public UnityEngine.Object FetchImmediate(string path, Type type)
    {
        if (isDisposed) throw new ObjectDisposedException(string.Empty);
        // Aborting first keeps an earlier asynchronous load for this path from replacing this
        // result when it finishes.
        Abort(path);
        var asset = Resources.Load(path, type);
        cache[path] = asset;
        return asset;
    }

    // 非同期Assetロード
    // レスポンスはUnit。要は待ち受け用
    public IObservable<Unit> Fetch(string path, Type type)
    {
        if (isDisposed) throw new ObjectDisposedException(string.Empty);
        Abort(path);

        // An AsyncSubject keeps its single value after completing, so callers subscribing after
        // the load finished still get notified; if the load is aborted first, it never signals.
        AsyncSubject<Unit> subject = new AsyncSubject<Unit>();

        var fetchDisposable = Observable.FromMicroCoroutine<ResourceRequest>(observer => LoadAsset(observer, path, type))
            // 通知が完了したら引数のpathへキャッシュを保存
            .Subscribe(req =>
            {
                // A missing asset still gets cached, as null.
                cache[path] = req.asset;
                // Assetを待ち受けていれば解除する
                if (subject != null)
                {
                    subject.OnNext(Unit.Default);
                    subject.OnCompleted();
                }
            });

        // ロード完了を待ち受けるために必要
        fetchDisposables[path] = fetchDisposable;

        // 待ち受ける場合
        return subject;
    }

    // 指定のAsset要求が存在すれば、その破棄処理
    public void Abort(string path)
    {
        if (isDisposed) throw new ObjectDisposedException(string.Empty);

        IDisposable fetchDisposable;
        if (fetchDisposables.TryGetValue(path, out fetchDisposable))
        {
            if (fetchDisposable != null)
            {
                fetchDisposable.Dispose();
            }
            fetchDisposables.Remove(path);
        }
    }

    // Cacheをクリア
    public void Clear()
    {
        // cacheはシーン移動を跨いでいる
        cache.Clear();
    }


    private static IEnumerator LoadAsset(IObserver<UnityEngine.ResourceRequest> observer, string path, Type type)
    {
        // Polls once per frame until Unity finishes the request; an exception thrown by a
        // subscriber during OnNext is turned into OnError.
        var request = Resources.LoadAsync(path, type);
        while (!request.isDone)
        {
            yield return null;
        }

        try
        {
            observer.OnNext(request);
            // 2回目以降の呼び出しを防ぐ
            // 例外発生時は再送されるのが健全
            observer.OnCompleted();
        }
        catch (Exception ex)
        {
            observer.OnError(ex);
        }
    }

    public void Dispose()
    {
        if (isDisposed) return;
        isDisposed = true;

        // Cancels every pending load so none writes into the cache later; the cache itself is
        // kept.
        foreach (var fetchDisposable in fetchDisposables.Values)
        {
            fetchDisposable.Dispose();
        }
        fetchDisposables.Clear();
        fetchDisposables = null;
    }

}
