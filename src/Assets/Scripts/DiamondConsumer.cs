/*
 * Keeps a queue of diamond consumption records persisted to a JSON file and submits them to the
 * server one at a time. Consume appends a positive amount and saves at once, so pending records
 * survive restarts. Submit fetches a user token, then sends a snapshot of the queue in order; each
 * success removes its record, saves and hands the server result to the synchronizer. The first
 * failure is logged and ends that submission, leaving unsent records for a later Submit.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UniRx;
using UniRx.Diagnostics;
using System.IO;
using System.Linq;

public class DiamondConsumer : DisposableBase
{
    #region static
    private static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("DiamondConsumer");
    #endregion

    #region ctors
    public DiamondConsumer(UserModel user, IDiamondConsumeApi api, DiamondSynchronizer diamondSynchronizer)
    {
        this.user = user;
        this.api = api;
        this.diamondSynchronizer = diamondSynchronizer;

        var path = Path.Combine(Application.persistentDataPath, "diamond_consumer.json");
        this.json = new PersistentJson(path).AddTo(Disposables);
        // Loaded before reading so stored records are restored; a missing "records" list is
        // created empty.
        this.json.LoadImmediate();

        this.records = ((List<object>)this.json.Root.SetDefaultLazy<string, object>("records", () => new List<object>())).SelectReactiveCollection(new Record.Converter());
        this.submitDisposable = new SerialDisposable().AddTo(Disposables);
    }
    #endregion

    UserModel user;
    IDiamondConsumeApi api;
    DiamondSynchronizer diamondSynchronizer;
    PersistentJson json;
    IReactiveCollection<Record> records;
    SerialDisposable submitDisposable;

    public IReadOnlyReactiveCollection<Record> Records { get { return this.records; } }

    public void Consume(int amount)
    {
        logger.LogFormatLazy("add record, amount={0}", amount);
        if (amount > 0)
        {
            this.records.Add(new Record(amount));
            this.json.SaveImmediate();
        }
    }

    public void Submit()
    {
        if (this.records.Count <= 0)
        {
            return;
        }
        // Clearing first disposes any submission still in flight, so only one submission runs at a
        // time.
        this.submitDisposable.Disposable = null;
        this.submitDisposable.Disposable = this.user.FetchUserToken()
            .ContinueWith(userToken =>
            {
                // Taking a snapshot keeps removals made as results arrive from disturbing the list
                // being sent.
                var records = this.records.ToArray();
                // Concat with Defer starts each request only after the previous one completes.
                return Observable.Concat(records.Select(rec => Observable.Defer(() =>
                {
                    logger.LogFormatLazy("consume, amount={0}", rec.Amount);
                    return api.ConsumeAsyncParsed(rec.Amount, userToken.UserId, userToken.Token)
                        .Select(result => Tuple.Create(result, rec));
                })));
            })
            .CatchIgnore((Exception e) =>
            {
                logger.ErrorFormatLazy("consume failure, exception={0}", e);
            })
            .Subscribe(tuple =>
            {
                var rec = tuple.Item2;
                var result = tuple.Item1;
                logger.Log("consume complete");
                // The file is saved only when the record was still present.
                if (this.records.Remove(rec))
                {
                    this.json.SaveImmediate();
                }
                this.diamondSynchronizer.Sync(result);
            });
    }

    public class Record
    {
        public Record(int amount)
        {
            this.amount = amount;
        }
        int amount;

        public int Amount { get { return this.amount; } }

        /// <summary>
        /// Each record is stored as a dictionary with a single "amount" entry.
        /// </summary>
        public class Converter : IValueConverter<object, Record>
        {
            public Record Convert(object value)
            {
                var src = (Dictionary<string, object>)value;
                int amount = MiniJsonHelper.GetInt(src, "amount").Value;
                return new Record(amount);
            }
            public object ConvertBack(Record value)
            {
                var dst = new Dictionary<string, object>();
                dst.Add("amount", value.amount);
                return dst;
            }
        }
    }
}
