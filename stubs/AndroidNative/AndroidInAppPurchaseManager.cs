// Stand-in for Stan's Assets Android Native: Google Play billing. The store connects and lists the products of
// products.json beside this library; every purchase is answered unpaid, unless a test calls CompletePurchase.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
	public static Action<BillingResult> ActionBillingSetupFinished = delegate { };
	public static Action<BillingResult> ActionRetrieveProducsFinished = delegate { };
	public static Action<BillingResult> ActionProductPurchased = delegate { };
	public static Action<BillingResult> ActionProductConsumed = delegate { };

	public readonly AndroidInventory Inventory = new AndroidInventory();
	public bool IsInventoryLoaded { get; private set; }

	public void LoadStore()
	{
		Debug.Log("[Billing] LoadStore: connected");
		ActionBillingSetupFinished(new BillingResult(BillingResult.OK, "Setup successful."));
	}

	public void RetrieveProducDetails()
	{
		string file = Path.Combine(Path.GetDirectoryName(typeof(AndroidInAppPurchaseManager).Assembly.Location), "AndroidNative", "products.json");
		Inventory.Products.Clear();
		Inventory.Products.AddRange(JsonConvert.DeserializeObject<List<GoogleProductTemplate>>(File.ReadAllText(file)));
		IsInventoryLoaded = true;
		Debug.Log("[Billing] RetrieveProducDetails: " + Inventory.Products.Count + " products");
		ActionRetrieveProducsFinished(new BillingResult(BillingResult.OK, "Inventory refresh done."));
	}

	public void Purchase(string SKU, string developerPayload)
	{
		Debug.Log("[Billing] Purchase " + SKU + ": no payment can be made here");
		ActionProductPurchased(new BillingResult(BillingResult.BILLING_UNAVAILABLE, "Billing unavailable: this store takes no payment."));
	}

	// For tests: the purchase of SKU succeeds, as if the player had paid.
	public GooglePurchaseTemplate CompletePurchase(string SKU, string developerPayload = "")
	{
		// packageName is cut from the SKU before its last dot: "com.game.gem100" gives "com.game",
		// and a SKU without a dot gives "". The signature is left empty. time counts milliseconds
		// since DateTime.MinValue. A Google Play purchase, by contrast, carries the app's own
		// package, a store signature and milliseconds since the Unix epoch.
		var purchase = new GooglePurchaseTemplate
		{
			orderId = "GPA.LOCAL-" + Guid.NewGuid().ToString("N"),
			packageName = SKU.Substring(0, Math.Max(0, SKU.LastIndexOf('.'))),
			SKU = SKU,
			developerPayload = developerPayload,
			signature = "",
			token = Guid.NewGuid().ToString("N"),
			time = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond,
			state = GooglePurchaseState.Purchased,
		};
		Inventory.Purchases.Add(purchase);
		Debug.Log("[Billing] Purchase " + SKU + ": paid, order " + purchase.orderId);
		ActionProductPurchased(new BillingResult(BillingResult.OK, "Success", purchase));
		return purchase;
	}

	public void Consume(string SKU)
	{
		GooglePurchaseTemplate purchase = Inventory.Purchases.Find(p => p.SKU == SKU);
		if (purchase != null) Inventory.Purchases.Remove(purchase);
		Debug.Log("[Billing] Consume " + SKU + (purchase != null ? ": consumed" : ": not owned"));
		ActionProductConsumed(purchase != null
			? new BillingResult(BillingResult.OK, "Successful consume.", purchase)
			: new BillingResult(BillingResult.ITEM_NOT_OWNED, "Item not owned."));
	}
}

public class AndroidInventory
{
	public readonly List<GoogleProductTemplate> Products = new List<GoogleProductTemplate>();
	public readonly List<GooglePurchaseTemplate> Purchases = new List<GooglePurchaseTemplate>();
}

public class BillingResult
{
	internal const int OK = 0, BILLING_UNAVAILABLE = 3, ITEM_NOT_OWNED = 8;

	public readonly int response;
	public readonly string message;
	public readonly GooglePurchaseTemplate purchase;
	public bool isSuccess { get { return response == OK; } }

	public BillingResult(int response, string message, GooglePurchaseTemplate purchase = null)
	{
		this.response = response;
		this.message = message;
		this.purchase = purchase;
	}

	public override string ToString() { return response + " " + message; }
}

public enum GooglePurchaseState { Purchased, Canceled, Refunded }

public class GooglePurchaseTemplate
{
	public string orderId, packageName, SKU, developerPayload, signature, token;
	public long time;
	public GooglePurchaseState state;
}

public class GoogleProductTemplate
{
	public string SKU, Title, PriceCurrencyCode;
	public float Price;
}
