/*
 * Connects to Google Play billing and passes each purchase to the game server. LoadStore sets up
 * billing, and product details are fetched after that. Purchases already in the Purchased state
 * are queued in reservedPurchased and sent one at a time, with each consume event releasing the
 * next. A new purchase goes through Purchase, OnProductPurchased and RequestPurchase, and
 * PurchaseCompleted fires when the server accepts it. Paid builds also run a license check that
 * only reports failures to analytics.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PurchaseManager : Singleton<PurchaseManager>
{
    /// <summary>
    /// Set while a billing setup is pending, so LoadStore does not start a second one. It is
    /// cleared when setup finishes, whether or not setup succeeded.
    /// </summary>
    private bool isTryLoadStore = false;

    /// <summary>
    /// Becomes true once billing connects and goes back to false if product retrieval fails, which
    /// lets LoadStore try again.
    /// </summary>
    public bool isStoreLoaded = false;

    /// <summary>
    /// Starts as an empty lambda so it can be invoked without a null check. It is raised when the
    /// server answers with code 0 or -1001.
    /// </summary>
    public Action<GooglePurchaseTemplate> PurchaseCompleted = purchase => { };
    public List<GooglePurchaseTemplate> reservedPurchased = new List<GooglePurchaseTemplate>();

    string base64Key;

    void Awake()
    {
        AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
        AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;

        if(Singleton<GameManager>.Instance.buildInfo.isPaid)
        {
            AN_LicenseManager.OnLicenseRequestResult += LicenseRequestResult;
            AN_LicenseManager.instance.StartLicenseRequest(base64Key);
        }
    }

    void LicenseRequestResult(AN_LicenseRequestResult result)
    {
        Debug.Log("LicenseRequestResult:" + result.ToString());
        // Every unlicensed result is reported as a warning, and RESULT_NOT_LICENSED is also
        // reported as a hack. Nothing else is done with the result here.
        if(result != AN_LicenseRequestResult.RESULT_LICENSED)
        {
            AndroidGoogleAnalytics.Instance.SendEvent("HackWarning", "Paid", result.ToString());

            if (result == AN_LicenseRequestResult.RESULT_NOT_LICENSED)
            {
                AndroidGoogleAnalytics.Instance.SendEvent("Hack", "Paid", result.ToString());
            }
        }
    }

    public void LoadStore()
    {
        if (isStoreLoaded || isTryLoadStore)
        {
            return;
        }

        isTryLoadStore = true;

        Debug.Log("LoadStore");

        AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;

        AndroidInAppPurchaseManager.Instance.LoadStore();
    }

    void OnBillingConnected(BillingResult result)
    {
        // One-shot handler: it unsubscribes itself, so a later LoadStore does not stack handlers.
        AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;

        if (result.isSuccess)
        {
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetriveProductsFinised;
            AndroidInAppPurchaseManager.Instance.RetrieveProducDetails();

            isStoreLoaded = true;
        }
        else
        {
            AndroidGoogleAnalytics.instance.SendEvent("StoreError", "LoadStore", result.ToString());
        }

        isTryLoadStore = false;

        Debug.Log("Connection Responce: " + result.response.ToString() + " " + result.message);
    }

    /// <summary>
    /// Sends only the first queued purchase per call. OnProductConsumed calls this again, so the
    /// queue drains one purchase per consume event; three restored purchases need three consume
    /// events.
    /// </summary>
    void CheckReservedConsumed()
    {
        if (reservedPurchased.Count > 0)
        {
            GooglePurchaseTemplate purchase = reservedPurchased[0];
            RequestPurchase(purchase, false);
            reservedPurchased.Remove(purchase);
        }
    }

    void OnRetriveProductsFinised(BillingResult result)
    {
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetriveProductsFinised;

        if (result.isSuccess)
        {
            foreach (GooglePurchaseTemplate purchase in AndroidInAppPurchaseManager.Instance.Inventory.Purchases)
            {
                // Only Purchased entries are queued; entries in other states are left alone.
                if (purchase.state == GooglePurchaseState.Purchased)
                {
                    reservedPurchased.Add(purchase);
                }
            }

            CheckReservedConsumed();
        }
        else
        {
            isStoreLoaded = false;
            AndroidGoogleAnalytics.instance.SendEvent("StoreError", "RetriveProducts", result.ToString());
        }

        Debug.Log("Connection Responce: " + result.response.ToString() + " " + result.message);
    }

    /// <summary>
    /// Sends the purchase fields to the server and acts on its reply. Codes 0 and -1001 complete
    /// the purchase. Codes 101, 102 and 202 show errors and 201 counts as a hack, but only when
    /// showErrorPopup is true, so restored purchases fail silently. Any other code only closes the
    /// loading panel.
    /// </summary>
    void RequestPurchase(GooglePurchaseTemplate purchase, bool showErrorPopup)
    {
        PrefabSingleton<LodingPanel>.Instance.StartProcess();

        Debug.Log("OnProductPurchased Request start");

        OsHttpManager httpMgr = Singleton<OsHttpManager>.Instance;
        string url = GameManager.GetServerUrl() + "buy_diamond.json";
        var parameters = new Dictionary<string, object>();
        parameters.Add("orderId", purchase.orderId);
        parameters.Add("packageName", purchase.packageName);
        parameters.Add("SKU", purchase.SKU);
        parameters.Add("developerPayload", purchase.developerPayload);
        parameters.Add("signature", purchase.signature);
        parameters.Add("token", purchase.token);
        parameters.Add("time", purchase.time);
        parameters.Add("state", purchase.state);

        httpMgr.Request(url, parameters, networkData =>
        {
            if (networkData.errorCode == 0)
            {
                PurchaseCompleted(purchase);
            }
            else if (networkData.errorCode == -1001)
            {
                PurchaseCompleted(purchase);
            }
            else if (networkData.errorCode == 101)
            {
                if (showErrorPopup) OsMsgBox.Show("존재하지 않는 상품입니다.", "오류", null, "확인", null);
            }
            else if (networkData.errorCode == 102)
            {
                if (showErrorPopup) OsMsgBox.Show("이미 처리된 결제 정보입니다. '설정>오류신고'기능으로 문의메일 부탁드립니다", "오류", null, "확인", null);
            }
            else if (networkData.errorCode == 201)
            {
                if (showErrorPopup)
                {
                    AndroidGoogleAnalytics.Instance.SendEvent("Hack", "Purchase", "PurchaseManager");
                    Singleton<GameManager>.Instance.DetectedHack("비정상적인 플레이나 프로그램이 감지되었습니다");
                }
            }
            else if (networkData.errorCode == 202)
            {
                if (showErrorPopup) OsMsgBox.Show("이미 지급된 결제 정보입니다. '설정>오류신고'기능으로 문의메일 부탁드립니다", "오류", null, "확인", null);
            }

            PrefabSingleton<LodingPanel>.Instance.EndProcess();
        }, true, OsHttpManager.CachePolicy.None);
    }

    public void Consume(string SKU)
    {
        AndroidInAppPurchaseManager.Instance.Consume(SKU);
    }

    void OnProductPurchased(BillingResult result)
    {
        if (result.isSuccess)
        {
            RequestPurchase(result.purchase, true);
        }

        // Closes the panel opened by Purchase whether or not billing succeeded. RequestPurchase
        // opens its own panel.
        PrefabSingleton<LodingPanel>.Instance.EndProcess();
    }

    void OnProductConsumed(BillingResult result)
    {
        CheckReservedConsumed();
        
        PrefabSingleton<LodingPanel>.Instance.EndProcess();
    }

    public void Purchase(string SKU)
    {
        Debug.Log("Start Purchase " + SKU);

        PrefabSingleton<LodingPanel>.Instance.StartProcess();

        // The second argument is a fixed developer payload string.
        AndroidInAppPurchaseManager.Instance.Purchase(SKU, "galritia");
    }

    public List<GoogleProductTemplate> GetInventoryProducts()
    {
        // Before the inventory has loaded, callers get a new empty list, so GetProduct finds
        // nothing and returns null.
        if (AndroidInAppPurchaseManager.Instance.IsInventoryLoaded == true)
        {
            return AndroidInAppPurchaseManager.Instance.Inventory.Products;
        }

        Debug.Log("GetInventoryProducts Error - Not Found Products");

        return new List<GoogleProductTemplate>();
    }

    public string GetSKUSuffix(string SKU)
    {
        // Example: "pack.gem.small" gives "small". A SKU without a dot gives LastIndexOf -1 and so
        // returns the whole string.
        int lastIndex = SKU.LastIndexOf('.');
        return SKU.Substring(lastIndex + 1);
    }

    public GoogleProductTemplate GetProduct(string SKU, bool isFullSKU)
    {
        // Only the argument is lowercased; product SKUs are compared as stored. Example: "SMALL"
        // with isFullSKU false matches a product "pack.gem.small".
        SKU = SKU.ToLower();

        List<GoogleProductTemplate> products = GetInventoryProducts();

        foreach (GoogleProductTemplate product in products)
        {
            if ( SKU == (isFullSKU ? product.SKU : GetSKUSuffix(product.SKU)) )
            {
                return product;
            }
        }

        return null;
    }
}
