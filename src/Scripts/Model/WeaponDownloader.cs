/*
 * Downloads the weapon image files listed in weapons.json from streaming assets into a weapons
 * folder under persistent data, and loads them back as textures. The constructor sets IsDone when
 * every listed file already exists. Otherwise Run fetches only the missing files, at most five at
 * a time, writes each to disk as it arrives, and sets IsDone when all have finished. A failure is
 * logged, sent to the ObserveError subject and clears isRunning so Run can be called again; Abort
 * cancels the downloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UniRx;
using System.Linq;
using UniRx.Diagnostics;
using Logger = UniRx.Diagnostics.Logger;

public sealed class WeaponDownloader : IDisposable
{
    static readonly Logger logger = new Logger("WeaponDownloader");

    ReactiveProperty<bool> isDone = new ReactiveProperty<bool>(false);
    bool isRunning;

    public IReadOnlyReactiveProperty<bool> IsDone
    {
        get { return isDone; }
    }

    public WeaponDownloader()
    {
        var paths = GetWeaponPaths();
        if (paths.All(path => File.Exists(ToFullPath(path))))
        {
            logger.Log("all weapons are downloaded");

            isDone.Value = true;
        }
    }

    Subject<Exception> errorSubject;
    public IObservable<Exception> ObserveError()
    {
        // Created on the first call; an error raised before anyone has called this is only logged.
        return errorSubject ?? (errorSubject = new Subject<Exception>());
    }

    public static string ToUrl(string path)
    {
        // When the environment variable is set, it replaces the default base. The path is appended
        // as is, so the base must end with a slash.
        return (Environment.GetEnvironmentVariable("TAPMONSTER_WEAPONS_URL") ?? "https://downloads.example/weapons/") + path;
    }

    public static string GetWeaponsDirectory()
    {
        return Path.Combine(Application.persistentDataPath, "weapons");
    }

    // OS依存の文字列になるので保存はしない
    public static string ToFullPath(string path)
    {
        return Path.Combine(GetWeaponsDirectory(), path);
    }

    public static Texture2D GetTexture(string path)
    {
        var fullPath = ToFullPath(path);
        if (File.Exists(fullPath))
        {
            var bytes = File.ReadAllBytes(fullPath);

            // The 256x256 size is a placeholder: LoadImage resizes the texture to the image, and
            // passing true makes it non-readable after upload.
            var texture2D = new Texture2D(256, 256, TextureFormat.RGBA32, false);
            texture2D.LoadImage(bytes, true);
            return texture2D;
        }
        return null;
    }

    public void Run()
    {
        // A second Run while one is active throws, and Run after IsDone returns without doing
        // anything.
        if (isRunning)
        {
            throw new InvalidOperationException();
        }
        if (isDone.Value)
        {
            return;
        }
        isRunning = true;

        var weaponsFolder = GetWeaponsDirectory();
        if (!Directory.Exists(weaponsFolder))
        {
            Directory.CreateDirectory(weaponsFolder);
        }

        // Files already on disk are skipped, so a run after a failure or Abort fetches only what
        // is still missing.
        var targets = GetWeaponPaths()
            .Where(path => !File.Exists(ToFullPath(path)));

        // Defer holds back each request until ParallelCore pulls it from the enumerator, which is
        // what limits how many run at once.
        var requests = targets.Select(path => Observable.Defer(() =>
        {
            var url = WeaponDownloader.ToUrl(path);
            logger.LogFormatLazy("download weapon, url={0}", url);

            return ObservableWWW.GetAndGetBytes(url)
                .Select(bytes => Tuple.Create(path, bytes));
        }));

        runDisposable = Parallel(requests, maxCount: 5)
            .Subscribe(tuple =>
            {
                var path = tuple.Item1;
                var bytes = tuple.Item2;

                var fullPath = WeaponDownloader.ToFullPath(path);
                File.WriteAllBytes(fullPath, bytes);
            },
            ex =>
            {
                logger.ErrorFormatLazy("download weapon failure, exception={0}", ex);

                isRunning = false;

                if (errorSubject != null)
                {
                    errorSubject.OnNext(ex);
                }

            }, () =>
            {
                isDone.Value = true;
            });
    }

    public void Abort()
    {
        if (runDisposable != null)
        {
            runDisposable.Dispose();
            runDisposable = null;
        }
        isRunning = false;
    }

    IDisposable runDisposable;
    bool isDisposed;

    public void Dispose()
    {
        if (isDisposed)
        {
            return;
        }
        isDisposed = true;

        if (runDisposable != null)
        {
            runDisposable.Dispose();
            runDisposable = null;
        }
    }

    static IObservable<T> Parallel<T>(IEnumerable<IObservable<T>> requests, int maxCount)
    {
        return Observable.FromCoroutine<T>((observer) => ParallelCore(observer, requests, maxCount));
    }

    /// <summary>
    /// Coroutine that keeps at most maxCount requests running. count goes up when a request starts
    /// and down when that request emits a value, so each request is expected to emit exactly once.
    /// The first error is stored and reported at the next check, made once per frame while waiting,
    /// and completion comes only after every started request has emitted. With a maxCount of zero
    /// or less, it ends without emitting or completing.
    /// </summary>
    static IEnumerator ParallelCore<T>(IObserver<T> observer, IEnumerable<IObservable<T>> requests, int maxCount)
    {
        if (maxCount <= 0)
        {
            yield break;
        }

        int count = 0;
        Exception error = null;

        using (var e = requests.GetEnumerator())
        {
            while (true)
            {
                while (count >= maxCount)
                {
                    if (error != null)
                    {
                        observer.OnError(error);
                        yield break;
                    }
                    yield return null;
                }

                if (e.MoveNext())
                {
                    count += 1;

                    Action<T> onNext = result =>
                    {
                        observer.OnNext(result);
                        count -= 1;
                    };

                    Action<Exception> onError = ex =>
                    {
                        if (error == null)
                        {
                            error = ex;
                        }
                    };

                    // Starts the request; its value and its error reach the two closures above.
                    e.Current.StartAsCoroutine(onNext, onError);
                }
                else
                {
                    break;
                }
            }
        }

        while (count > 0)
        {
            if (error != null)
            {
                observer.OnError(error);
                yield break;
            }
            yield return null;
        }

        observer.OnCompleted();
    }

    /// <summary>
    /// Entries that are not strings are skipped, and if ParseToList returns null, no paths are
    /// yielded.
    /// </summary>
    static IEnumerable<string> GetWeaponPaths()
    {
        var json = StreamingAssetsReader.ReadAllText("weapons.json");

        var paths = MiniJsonHelper.ParseToList(json);
        if (paths != null)
        {
            foreach (var p in paths)
            {
                var path = p as string;
                if (path != null)
                {
                    yield return path;
                }
            }
        }
    }
}
