/////////////////////////////////////////////////////////////////
//
//  Apple App Store purchase receipt.
//
/////////////////////////////////////////////////////////////////

using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Albeza
{
	public class ApplePurchase
	{
		public string Store;
		public string TransactionID;
		public string Payload;

		/// <summary>
		/// Fills Store, TransactionID and Payload from the receipt JSON with JsonUtility, which
		/// sets only public fields whose names match keys; Payload stays an unparsed string.
		/// </summary>
		public static ApplePurchase FromJson(string json)
		{
			return UnityEngine.JsonUtility.FromJson<ApplePurchase>(json);
		}
	}
}
