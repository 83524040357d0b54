/////////////////////////////////////////////////////////////////
//
//  Google Play purchase receipt.
//
/////////////////////////////////////////////////////////////////

using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Albeza
{
	public class JsonData
	{
		public string orderId;
		public string packageName;
		public string productId;
		public long purchaseTime;
		public int purchaseState;
		public string purchaseToken;
	}

	public class PayloadData
	{
		public JsonData JsonData;
		public string signature;
		public string json;

		/// <summary>
		/// Payload text holds the purchase data as JSON text in its json field, so parsing takes
		/// two passes.
		/// </summary>
		public static PayloadData FromJson(string json)
		{
			var purchasedData = UnityEngine.JsonUtility.FromJson<PayloadData>(json);
			// The json field is a JSON document stored as a string, so it is parsed a second time
			// and overwrites JsonData with the typed purchase fields.
			purchasedData.JsonData = UnityEngine.JsonUtility.FromJson<JsonData>(purchasedData.json);
			return purchasedData;
		}
	}

	public class GooglePurchase
	{
		public PayloadData PayloadData;
		public string Store;
		public string TransactionID;
		public string Payload;

		/// <summary>
		/// Parsing runs in three steps: the receipt, then its Payload string into PayloadData, then
		/// that payload's json string into JsonData.
		/// </summary>
		public static GooglePurchase FromJson(string json)
		{
			var purchasedData = UnityEngine.JsonUtility.FromJson<GooglePurchase>(json);
			// JsonUtility does not parse a string field as an object, so Payload is passed on to
			// PayloadData.FromJson by hand.
			purchasedData.PayloadData = Albeza.PayloadData.FromJson(purchasedData.Payload);
			return purchasedData;
		}

	}
}
