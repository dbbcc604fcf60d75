/*
 * Keeps pending store purchase receipts in a JSON file under the persistent data path and retries
 * each one when constructed. For each record it fetches a user token and pulls "json" and
 * "signature" from the receipt payload. It sends them to the purchase API. On a result it drops
 * the record whose orderId or purchaseToken matches the returned receipt, saves the file, passes
 * the diamond amounts to the DiamondSynchronizer, and signals ObservePurchased. Failures are only
 * logged, so the record stays in the file and is tried again the next time a purchaser is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;

public class DiamondPurchaser : DisposableBase
{
	private static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("DiamondPurchaser");

	private UserModel user;

	private IDiamondPurchaseApiAndroid api;

	private DiamondSynchronizer diamondSynchronizer;

	private PersistentJson json;

	private IReactiveCollection<Record> records;

	private CompositeDisposable processDisposables;

	private Subject<Unit> purchased;

	public IReadOnlyReactiveCollection<Record> Records
	{
		get { return this.records; }
	}

	public DiamondPurchaser(UserModel user, IDiamondPurchaseApiAndroid api, DiamondSynchronizer diamondSynchronizer)
	{
		this.user = user;
		this.api = api;
		this.diamondSynchronizer = diamondSynchronizer;

		var path = Path.Combine(Application.persistentDataPath, "diamond_purchaser.json");
		this.json = new PersistentJson(path).AddTo(this.Disposables);
		// The file must be loaded before reading "records" from its root; otherwise the list would
		// start empty.
		this.json.LoadImmediate();
		// Binds to the "records" list in the file root, creating an empty list when absent. Each
		// element converts to a Record via Record.Converter.
		this.records = ((List<object>)this.json.Root.SetDefaultLazy("records", () => new List<object>())).
			SelectReactiveCollection(new Record.Converter());
		this.processDisposables = new CompositeDisposable().AddTo(this.Disposables);

		logger.LogFormatLazy("record count={0}", this.records.Count);

		// Processing is asynchronous, so the constructor returns before any purchase completes.
		foreach (var record in this.records) {
			this.ProcessRecord(record);
		}
	}

	public IObservable<Unit> ObservePurchased()
	{
		return this.purchased ?? (this.purchased = new Subject<Unit>().AddTo(this.Disposables));
	}

	private void ProcessRecord(Record record)
	{
		logger.LogLazy(() => string.Format("purchase, receipt={0}", record.ReceiptJson));

		// Each in-flight purchase is tracked in processDisposables, so disposing the purchaser
		// cancels it. Completion removes it again.
		var disposable = new SingleAssignmentDisposable().AddTo(this.processDisposables);

		var source =
			this.user.FetchUserToken().
			ContinueWith(userToken => {
			var payload = record.Receipt.Payload;
			logger.LogFormatLazy("payload={0}", payload);
			var dict = MiniJsonHelper.ParseToDictionary(payload);
			if (dict != null) {
				var json = dict.GetString("json");
				var signature = dict.GetString("signature");
				logger.LogFormatLazy("json={0}", json);
				logger.LogFormatLazy("signature={0}", signature);
				if (json != null && signature != null) {
					return this.api.PurchaseAsyncParsed(userToken.UserId, json, signature, userToken.Token);
				}
			}
			// A payload that is not a JSON object, or lacks "json" or "signature", becomes an
			// error that CatchIgnore below logs and swallows.
			return Observable.Throw<ApiExtensions.PurchaseResultAndroid>(new InvalidOperationException("Invalid JSON."));
		});

		disposable.Disposable = source.CatchIgnore((Exception e) => {
			logger.ErrorFormatLazy("purchase failure, exception={0}", e);
		}).Subscribe(result => {
			logger.LogLazy(() =>
			               string.Format("purchase complete, receipt={0}, pay diamond={1}, free diamond={2}", 
			                             MiniJSON.Json.Serialize(result.Receipt), 
			                             result.PayDiamond,
			                             result.FreeDiamond
			               ));

			this.processDisposables.Remove(disposable);

			if (result.Receipt != null) {
				// orderId is preferred and purchaseToken is the fallback. RemoveRecordAndroid
				// tests the key against both fields of each record.
				var key = result.Receipt.GetString("orderId") ??
					result.Receipt.GetString("purchaseToken");
				if (key != null) {
					var removed = this.RemoveRecordAndroid(key);
					if (removed) {
						logger.LogFormatLazy("record removed, key={0}", key);
						// The file is saved only when a record was actually removed.
						this.json.SaveImmediate();
					}
				}
			}

			// Runs even when no matching record was found, so the wallet still takes the server's
			// amounts.
			this.diamondSynchronizer.Sync(result);

			if (this.purchased != null) {
				this.purchased.OnNext(Unit.Default);
			}
		});
	}

	/// <summary>
	/// Iterates a snapshot because it removes from the collection. Only the first record whose
	/// payload "json" has a matching orderId or purchaseToken is removed.
	/// </summary>
	private bool RemoveRecordAndroid(string orderId)
	{
		foreach (var r in this.records.ToArray()) {
			var dict = MiniJsonHelper.ParseToDictionary(r.Receipt.Payload);
			if (dict != null) {
				var dict2 = dict.GetDictionary("json");
				if (dict2 != null) {
					var value = dict2.GetString("orderId");
					if (value == orderId) {
						this.records.Remove(r);
						return true;
					}
					value = dict2.GetString("purchaseToken");
					if (value == orderId) {
						this.records.Remove(r);
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// One pending purchase: the raw receipt JSON, and the Receipt parsed from it once at
	/// construction.
	/// </summary>
	public class Record
	{
		private string receiptJson;

		private Receipt receipt;

		public Record(string receiptJson)
		{
			this.receiptJson = receiptJson;
			this.receipt = global::Receipt.Parse(receiptJson);
		}

		public string ReceiptJson
		{
			get { return this.receiptJson; }
		}

		public Receipt Receipt
		{
			get { return this.receipt; }
		}

		/// <summary>
		/// Persisted form is a dictionary with a single "receipt" key holding the raw JSON string.
		/// </summary>
		public class Converter : IValueConverter<object, Record>
		{
			public Record Convert(object value)
			{
				var dict = (Dictionary<string,object>)value;
				var receiptJson = dict.GetString("receipt");
				return new Record(receiptJson);
			}

			public object ConvertBack(Record value)
			{
				var dict = new Dictionary<string, object>();
				dict.Add("receipt", value.receiptJson);
				return dict;
			}
		}
	}
}
