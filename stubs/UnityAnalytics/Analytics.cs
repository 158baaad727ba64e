// Stand-in for Unity Analytics: each call is logged and nothing is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			Debug.Log("[Analytics] CustomEvent " + customEventName + (eventData == null ? "" : " (" + eventData.Count + " values)"));
		}

		public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
		{
			Debug.Log("[Analytics] Transaction " + productId + " " + amount + " " + currency);
		}
	}
}
