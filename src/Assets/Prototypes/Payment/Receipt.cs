/*
 * Store receipt read from a JSON object's "Store", "TransactionID" and "Payload" string fields.
 * Parse returns null when the JSON is not an object. Missing fields become whatever GetString
 * returns for them.
 */
using System.Collections.Generic;
using MiniJSON;

public class Receipt
{
	private string store;

	private string transactionId;

	private string payload;

	public string Store
	{
		get { return this.store; }
	}

	public string TransactionId
	{
		get { return this.transactionId; }
	}

	public string Payload
	{
		get { return this.payload; }
	}

	private Receipt(Dictionary<string, object> dict)
	{
		this.store = dict.GetString("Store");
		this.transactionId = dict.GetString("TransactionID");
		this.payload = dict.GetString("Payload");
	}

	public static Receipt Parse(string json)
	{
		var dict = (Json.Deserialize(json) as Dictionary<string, object>);
		if (dict == null) {
			return null;
		}
		return new Receipt(dict);
	}
}
