/*
 * Keeps one user's account state as reactive properties bound to keys of a dictionary, and keeps
 * that state in step with a remote user API. Create registers a new user once, and FetchToken logs
 * in with the user id. Upload, ResetExId and the name-change pipeline all go through
 * FetchUserToken, which pairs the id with a token. Each operation holds its subscription in its
 * own SerialDisposable, so starting it again drops the earlier run. The token property, the serial
 * disposables and the name-change subscription are added to the inherited Disposables collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UniRx.Diagnostics;
using Logger = UniRx.Diagnostics.Logger;

public class UserModel : DisposableBase
{
    static readonly Logger logger = new Logger("UserModel");

    IUserApi api;
    /// <summary>
    /// Called at each upload to build the payload, so the data sent reflects state at the moment of
    /// the upload, not at construction.
    /// </summary>
    Func<string> uploadDataFactory;

    /// <summary>
    /// Null means no user has been created yet; Create, FetchUserId and FetchToken all depend on it
    /// becoming non-null.
    /// </summary>
    IReactiveProperty<string> userId;
    IReactiveProperty<DateTimeOffset?> creationTime;
    IReactiveProperty<string> localUserName;
    IReactiveProperty<string> remoteUserName;
    /// <summary>
    /// Unlike the other properties, this one is not bound to the source dictionary; it is filled
    /// only by FetchToken.
    /// </summary>
    IReactiveProperty<string> token;
    IReactiveProperty<string> exId;
    IReactiveProperty<DateTimeOffset?> uploadTime;

    SerialDisposable createDisposable;
    SerialDisposable loginDisposable;
    SerialDisposable uploadDisposable;
    SerialDisposable resetExIdDisposable;

    /// <summary>
    /// Set before the create request starts, so a second Create call made while the first is still
    /// retrying does nothing.
    /// </summary>
    bool calledCreate;

    public IUserApi UserApi
    {
        get { return api; }
    }

    public IReadOnlyReactiveProperty<string> UserId
    {
        get { return userId; }
    }

    public IReadOnlyReactiveProperty<DateTimeOffset?> CreationTime
    {
        get { return creationTime; }
    }

    /// <summary>
    /// Writable; each new value is sent to the server by the name-change pipeline built in
    /// Initialize.
    /// </summary>
    public IReactiveProperty<string> UserName
    {
        get { return localUserName; }
    }

    public IReactiveProperty<string> Token
    {
        get { return token; }
    }

    public IReadOnlyReactiveProperty<string> ExId
    {
        get { return exId; }
    }

    public IReadOnlyReactiveProperty<DateTimeOffset?> UploadTime
    {
        get { return uploadTime; }
    }

    public UserModel(IUserApi api, Dictionary<string, object> source, string defaultUserName, Func<string> uploadDataFactory)
    {
        this.api = api;
        this.uploadDataFactory = uploadDataFactory;

        Initialize(source, defaultUserName);
    }

    // public

    public void Create()
    {
        if (calledCreate || userId.Value != null)
        {
            return;
        }
        calledCreate = true;

        logger.Log("CREATE NEW USER");

        // TakeUntil ends the request once userId becomes non-null from elsewhere. The Do checks
        // turn a result that lacks either field into an error, so OnErrorRetry resubscribes after
        // five seconds and keeps doing so until a complete result arrives.
        createDisposable.Disposable = api.CreateUserAsyncParsed(localUserName.Value)
            .TakeUntil(userId.TakeNotNullOne())
            .Do(result =>
            {
                if (result.UserId == null)
                {
                    throw new InvalidOperationException("UserId is null.");
                }
                if (result.CreationTime == null)
                {
                    throw new InvalidOperationException("CreationTime is null.");
                }
            })
            .OnErrorRetry((Exception e) =>
            {
                logger.LogFormatLazy("create user retry, exception={0}", e);
            }, TimeSpan.FromSeconds(5))
            .Subscribe(result =>
            {
                logger.LogFormatLazy("new user, id={0}, creationTime={1}", result.UserId, result.CreationTime);

                userId.Value = result.UserId;
                // CreationTime was checked for null in the Do step above, so reading .Value here
                // has a value to read.
                creationTime.Value = result.CreationTime.Value;
            });
    }

    /// <summary>
    /// Returns the id at once if it is known; otherwise it returns userId through TakeNotNullOne.
    /// </summary>
    public IObservable<string> FetchUserId()
    {
        if (userId.Value != null)
        {
            return Observable.Return(userId.Value);
        }
        return userId.TakeNotNullOne();
    }

    public IObservable<string> FetchToken(bool refresh = false)
    {
        // Login waits for a user id and then calls the API. CatchIgnore logs a failure and ends
        // the stream without an error, so a failed login gives callers no token rather than an
        // exception.
        var observable = userId.TakeNotNullOne()
            .ContinueWith(id =>
            {
                logger.LogFormatLazy("fetch token, user id={0}", id);
                return api.LoginAsyncParsed(id);
            })
            .CatchIgnore((Exception e) =>
            {
                logger.ErrorFormatLazy("fetch token failure, exception={0}", e);
            });

        if (refresh)
        {
            // A buffer of 1 hands the token from this login to subscribers that arrive after it
            // completes; the subject never holds the older token kept in the property.
            var subject = new ReplaySubject<string>(1);

            // Clearing first disposes the previous login before the new Subscribe runs. The
            // right-hand side is evaluated before the assignment, so without this the old and new
            // logins would overlap.
            loginDisposable.Disposable = null;
            loginDisposable.Disposable = observable
                .Subscribe(t =>
                {
                    logger.Log("fetch token complete");

                    token.Value = t;
                    subject.OnNext(t);
                });
            return subject;
        }
        else
        {
            loginDisposable.Disposable = null;
            loginDisposable.Disposable = observable
                .Subscribe(t =>
                {
                    logger.Log("fetch token complete");

                    token.Value = t;
                });
            // Answers from the token property, which the login above fills, rather than from the
            // login stream itself.
            return token.TakeNotNullOne();
        }
    }

    public IObservable<string> Upload()
    {
        // CatchIgnore swallows errors in the upload chain, so forwarding them to this AsyncSubject
        // is the only way the caller learns of a failure.
        AsyncSubject<string> errorSubject = new AsyncSubject<string>();

        uploadDisposable.Disposable = null;
        uploadDisposable.Disposable = FetchUserToken()
            .ContinueWith(userToken =>
            {
                logger.LogFormatLazy("upload, id={0}", userToken.UserId);

                return api.UploadDataAsyncParsed(uploadDataFactory(), userToken.UserId, userToken.Token);
            })
            .CatchIgnore((Exception e) =>
            {
                logger.ErrorFormatLazy("upload failure, exception={0}", e);
                if (errorSubject != null)
                {
                    errorSubject.OnError(e);
                }
            })
            .Subscribe(result =>
            {
                logger.LogFormatLazy("upload complete, ex id={0}, upload time={1}", result.ExId, result.UploadTime);

                exId.Value = result.ExId;
                uploadTime.Value = result.UploadTime;
            });

        var uploadFailed = errorSubject;

        // The caller gets the ex id once it is set, or the upload error. An error from either
        // merged source ends the merged stream.
        return Observable.Merge(exId.TakeNotNullOne(), uploadFailed);
    }

    /// <summary>
    /// Each call starts a fresh FetchToken, which replaces any login already in progress. Zip pairs
    /// the id with the token, and TakeOne keeps only the first pair.
    /// </summary>
    public IObservable<UserToken> FetchUserToken(bool refreshToken = false)
    {
        var userId = FetchUserId();
        var token = FetchToken(refreshToken);

        return userId.Zip(token, (u, t) => new UserToken(u, t)).TakeOne();
    }

    public void ResetExId()
    {
        // Drops any earlier reset request before the values are cleared.
        resetExIdDisposable.Disposable = null;

        // Cleared locally at once, before the server request, so both properties read null until a
        // later upload sets them.
        exId.Value = null;
        uploadTime.Value = null;

        resetExIdDisposable.Disposable = FetchUserToken()
            .ContinueWith(userToken =>
            {
                // The API result is not stored; Subscribe with no handlers only runs the request.
                return api.UpdateExIdAsyncParsed(userToken.UserId, userToken.Token);
            })
            .Subscribe();
    }

    // private

    void Initialize(Dictionary<string, object> source, string defaultUserName)
    {
        // Each property below is bound to one key of this dictionary with the given default, and
        // is converted from object through MyValueConverterProvider.Default.
        var data = source.ToReactiveDictionary();

        userId = data.ValueAsReactiveProperty("user_id", null)
            .SelectReactiveProperty<object, string>(MyValueConverterProvider.Default);
        creationTime = data.ValueAsReactiveProperty("creation_time", null)
            .SelectReactiveProperty<object, DateTimeOffset?>(MyValueConverterProvider.Default);
        localUserName = data.ValueAsReactiveProperty("current_user_name", defaultUserName)
            .SelectReactiveProperty<object, string>(MyValueConverterProvider.Default);
        remoteUserName = data.ValueAsReactiveProperty("remote_user_name", null)
            .SelectReactiveProperty<object, string>(MyValueConverterProvider.Default);
        exId = data.ValueAsReactiveProperty("ex_id", null)
            .SelectReactiveProperty<object, string>(MyValueConverterProvider.Default);
        uploadTime = data.ValueAsReactiveProperty("upload_time", null)
            .SelectReactiveProperty<object, DateTimeOffset?>(MyValueConverterProvider.Default);

        token = new ReactiveProperty<string>().AddTo(Disposables);

        createDisposable = new SerialDisposable().AddTo(Disposables);
        loginDisposable = new SerialDisposable().AddTo(Disposables);
        uploadDisposable = new SerialDisposable().AddTo(Disposables);
        resetExIdDisposable = new SerialDisposable().AddTo(Disposables);

        // If the stored local name differs from the last name the server accepted, it is sent once
        // at startup, e.g. a local name "Bob" with a null remote name sends "Bob". After that,
        // only later changes are sent, because SkipLatestValueOnSubscribe leaves out the current
        // value.
        var userNameSources = new List<IObservable<string>>();
        if (localUserName.Value != remoteUserName.Value)
        {
            userNameSources.Add(Observable.Return(localUserName.Value));
        }
        userNameSources.Add(localUserName.SkipLatestValueOnSubscribe());

        // Switch drops a name request still in flight when a newer name arrives, so only the
        // latest name is sent through to completion. CatchIgnore keeps one failed request from
        // ending the whole pipeline.
        var changeName = Observable.Merge(userNameSources)
            .Select(userName =>
            {
                return FetchUserToken()
                    .ContinueWith(userToken =>
                    {
                        return api.ChangeUserNameAsyncParsed(userName, userToken.UserId, userToken.Token);
                    })
                    .CatchIgnore((Exception e) =>
                    {
                        logger.ErrorFormatLazy("change name failure, exception={0}", e);
                    });
            })
            .Switch();

        changeName.Subscribe(u =>
        {
            logger.LogFormatLazy("change user name success, user name={0}", u.UserName);

            // Recording the accepted name makes the local and remote values equal, and those are
            // the two values the startup check compares.
            remoteUserName.Value = u.UserName;
        }, e =>
        {
            logger.WarningFormatLazy("change user name failure, exception={0}", e);
        })
            .AddTo(Disposables);
    }
}

/// <summary>
/// Pair of user id and login token, set only in the constructor and built by FetchUserToken.
/// </summary>
public class UserToken
{
    string userId;
    string token;

    public UserToken(string userId, string token)
    {
        this.userId = userId;
        this.token = token;
    }

    public string UserId
    {
        get { return userId; }
    }

    public string Token
    {
        get { return token; }
    }
}
