// Stand-in for Stan's Assets Android Native: Google Analytics; each call is logged and nothing is sent.
using UnityEngine;

public class AndroidGoogleAnalytics : SA_Singleton<AndroidGoogleAnalytics>
{
	static void Log(string call) { Debug.Log("[GoogleAnalytics] " + call); }

	public void StartTracking() { Log("StartTracking"); }
	public void EnableAdvertisingIdCollection(bool enable) { Log("EnableAdvertisingIdCollection " + enable); }
	public void SendView(string appScreen) { Log("SendView " + appScreen); }
	public void SendEvent(string category, string action, string label) { Log("SendEvent " + category + " / " + action + " / " + label); }
	public void SendEvent(string category, string action, string label, long value) { Log("SendEvent " + category + " / " + action + " / " + label + " = " + value); }

	public void SendEvent(string category, string action, string label, long value, string key, string val)
	{
		Log("SendEvent " + category + " / " + action + " / " + label + " = " + value + " (" + key + ": " + val + ")");
	}

	public void CreateItem(string id, string name, string sku, string category, float price, int quantity, string currencyCode)
	{
		Log("CreateItem " + id + " " + name + " " + sku + " " + category + " " + price + " x" + quantity + " " + currencyCode);
	}
}
