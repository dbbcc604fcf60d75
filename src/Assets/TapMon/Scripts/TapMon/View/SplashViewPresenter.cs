/*
 * Runs the splash screen, showing a loading state until the user has an id; after that, a tap
 * hides the splash and starts the game ticker. It also accepts a takeover code: an entered code is
 * sent with a fresh user token to download saved data. The data is written to the game's data
 * file, and then the TapMon scene is loaded. A failed download only logs the error and resets the
 * code and download views.
 */
using System;
using System.IO;
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Logger = UniRx.Diagnostics.Logger;

public class SplashViewPresenter : GameModelPresenterBase
{
    public SplashView view;
    /// <summary>
    /// Signals destruction so TakeUntil cuts off an in-flight download; it stays null when
    /// Initialize stops early, which OnDestroy checks.
    /// </summary>
    Subject<Unit> onDestroy;

    static readonly Logger logger = new Logger("SplashViewPresenter");

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        if (!view)
        {
            logger.Warning("view is null", null);
            return;
        }

        onDestroy = new Subject<Unit>().AddTo(gameObject);

        base.Initialize(gameModel);
    }

    protected override IDisposable OnLoaded(GameModel model)
    {
        view.Show();
        view.SetLoading(false);
        view.SetLoading(true);

        var disposables = new CompositeDisposable();

        model.User.UserId
        .Subscribe(id =>
        {
            if (id != null)
                view.SetLoading(false);
        })
        .AddTo(disposables);

        view.ObserveClick()
        
        .TakeOne(_ => model.User.UserId.Value != null) // nullだった場合にイベントを継続できないためTakeOneを使う

        .Subscribe(_ =>
        {
            view.Hide();
            model.Ticker.Enabled = true;
        })
        .AddTo(disposables);

        view.ObserveTakeoverData()
        .Subscribe(_ =>
        {
            view.ShowCodeView();
        })
        .AddTo(disposables);

        view.ObserveCloseCode()
        .Subscribe(_ =>
        {
            view.HideCodeView();
        })
        .AddTo(disposables);

        view.ObserveInputCode()
        .Subscribe(code =>
        {
            view.HideCodeView();
            view.SetDownloading(true);

            // The token is fetched first and the download then uses it. The API error handler runs
            // before the general one, and both end the stream without a result, so no file is
            // written and no scene is loaded.
            model.User.FetchUserToken(false)
            .ContinueWith(userToken => model.UserApi.DownloadDataAsyncParsed(code, userToken.UserId, userToken.Token))
            .TakeUntil(onDestroy)
            .CatchIgnore<ApiExtensions.DownloadResult, ApiErrorException>(e => {
                logger.ErrorFormatLazy("download failure, exception={0}", e);

                view.HideCodeView();
                view.SetDownloading(false);
            })
            .CatchIgnore<ApiExtensions.DownloadResult, Exception>(e =>
            {
                logger.ErrorFormatLazy("download failure, exception={0}", e);

                view.HideCodeView();
                view.SetDownloading(false);
            })
            .Subscribe(result =>
            {
                // DLに成功したのでロード
                File.WriteAllBytes(GameModelContainer.ExDataPath, Convert.FromBase64String(result.UserData));

                // The Base64-decoded data has been written synchronously just above, so it is on
                // disk before the scene load starts.
                SceneManager.LoadScene("TapMon");
            });
        })
        .AddTo(disposables);

        return disposables;
    }

    void OnDestroy()
    {
        // Nothing to signal when Initialize returned before creating the subject.
        if (onDestroy == null) return;
        onDestroy.OnNext(Unit.Default);
        onDestroy.OnCompleted();
    }
}
