/*
 * Sends JSON requests one at a time through a queue and hands each parsed reply to the caller's
 * delegate. Request serializes the data, adds token headers once a token is known, and enqueues
 * the call. RequestInQueue is polled every 0.1 s and also called after each enqueue and
 * completion; it starts a coroutine for the head request only. WaitForRequest answers from a cache
 * or the network, turns local failures into negative codes, and handles server codes with popups,
 * retries or a game reset. FinishRequest then calls the delegate and dequeues the head so the next
 * request can start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using JsonFx.Json;
using System.Text;

public class OsHttpManager : Singleton<OsHttpManager> {

    /// <summary>
    /// Holds one queued call: its body and headers, the live WWW once sent, and the flags the queue
    /// uses to avoid starting it twice or to drop it after cancellation.
    /// </summary>
    public class RequestInfo {
        public RequestInfo(string url, string json, Dictionary<string, string> headers, bool needRetry, OsHttpRequestDelegate onResponseDelegate, CachePolicy cachePolicy) {
            this.url = url;
            this.json = json;
            this.headers = headers;
            this.onResponseDelegate = onResponseDelegate;
            this.cachePolicy = cachePolicy;
            this.needRetry = needRetry;
        }
        /// <summary>
        /// Set when a coroutine takes this request, and cleared by the retry popup so the next poll
        /// sends it again.
        /// </summary>
        public Boolean isRunning = false;
        public Boolean isCancel { get; private set; }
        public String url { get; private set; }
        public String json { get; private set; }
        public Boolean needRetry;
        public WWW www { get; private set; }
        public CachePolicy cachePolicy { get; private set; }
        private Dictionary<string, string> headers;
        public OsHttpRequestDelegate onResponseDelegate;
        /// <summary>
        /// Disposes any in-flight WWW and marks the request cancelled; later calls do nothing.
        /// </summary>
        public void Cancel() {
            if (!this.isCancel) {
                if (this.www != null) {
                    this.www.Dispose();
                }
                this.isCancel = true;
            }
        }
        /// <summary>
        /// Each call replaces www, which is how a retry sends a fresh request with the same body
        /// and headers. After cancellation no new WWW is made, and the previous one (null if never
        /// sent) is returned.
        /// </summary>
        public WWW CreateWWWForRequest() {
            if (!this.isCancel) {
                this.www = new WWW(url, Encoding.UTF8.GetBytes(json), headers);
            }
            return this.www;
        }
    }

    public enum CachePolicy {
        None,
        Permanent,
        Impermanent
    }

    /// <summary>
    /// Non-generic FIFO of RequestInfo. The head is the only request that may be running, and it
    /// stays at the head until FinishRequest removes it.
    /// </summary>
    public Queue requestQueue = new Queue();

    /// <summary>
    /// Taken from the TOKEN response header. It is null until the first such reply, and while it is
    /// null requests carry no apiVer, token or subToken headers.
    /// </summary>
    public String token { get; private set; }

    /// <summary>
    /// Counter mixed into subToken. It resets to 0 whenever a new token arrives, so the first
    /// request after that uses 1.
    /// </summary>
    private int accessSeq = 0;
    /// <summary>
    /// In-memory cache for CachePolicy.Impermanent, keyed by url + json; it lasts only as long as
    /// this manager object.
    /// </summary>
    Dictionary<String, String> impermanentCache = new Dictionary<string, string>();

    /// <summary>
    /// Protected, so code outside the class hierarchy can't construct the manager with new.
    /// </summary>
    protected OsHttpManager() {
    }

    private void Start() {
        // Polling matters because a request whose isRunning was cleared by the retry popup is only
        // restarted by a later call here.
        InvokeRepeating("RequestInQueue", 0f, 0.1f);
    }

    /// <summary>
    /// Peeks without dequeuing, so a running head blocks every request behind it, and a call made
    /// while the head runs does nothing.
    /// </summary>
    public void RequestInQueue() {
        if (requestQueue.Count > 0) {
            RequestInfo requestInfo = (RequestInfo)requestQueue.Peek();
            if (!requestInfo.isRunning) {
                requestInfo.isRunning = true;
                StartCoroutine(WaitForRequest(requestInfo));
            }
        }
    }

    public delegate void OsHttpRequestDelegate(NetworkData responseData);

    /// <summary>
    /// The token and the next accessSeq are captured when the call is enqueued, not when it is
    /// sent. A retried request therefore resends the same headers.
    /// </summary>
    public void Request(String url, IDictionary<string, object> data, OsHttpRequestDelegate onResponseDelegate, Boolean needRetry = true, CachePolicy cachePolicy = CachePolicy.None) {
        lock (requestQueue) {
            JsonWriterSettings writerSettings = new JsonWriterSettings();
            writerSettings.AddTypeConverter(new CustomConverter());
            StringBuilder builder = new StringBuilder();
            JsonWriter writer = new JsonWriter(builder, writerSettings);

            writer.Write(data);

            String jsonString = builder.ToString();

            Dictionary<String, String> headers = new Dictionary<string, string>() { { "Content-Type", "text/json" }, { "Content_Lenth", jsonString.Length.ToString() } };
            if (this.token != null) {
                // Example: after a TOKEN reply resets accessSeq to 0, the next two requests
                // encrypt deviceUniqueIdentifier + ":1" and then + ":2" via Security.AES_encrypt
                // with the token.
                String subToken = Security.AES_encrypt(SystemInfo.deviceUniqueIdentifier + ":" + (++accessSeq), this.token);
                headers.Add("apiVer", GameManager.ApiVer);
                headers.Add("token", this.token);
                headers.Add("subToken", subToken);
            }

            RequestInfo requestInfo = new RequestInfo(url, jsonString, headers, needRetry, onResponseDelegate, cachePolicy);
            requestQueue.Enqueue(requestInfo);
        }

        // Starts the new request at once if it is the only one queued; otherwise it waits behind
        // the head.
        RequestInQueue();
    }

    /// <summary>
    /// Only the head can be running, so only it needs Cancel. When its coroutine resumes, the
    /// isCancel check ends it without calling the delegate. The other requests are dropped by
    /// Clear.
    /// </summary>
    public void CancelAll() {
        lock (requestQueue) {
            if (requestQueue.Count > 0) {
                RequestInfo requestInfo = (RequestInfo)requestQueue.Peek();
                requestInfo.Cancel();
            }
            requestQueue.Clear();
        }
    }

    /// <summary>
    /// Each confirm opens url (if non-null) and shows the same popup again, so the message never
    /// goes away; server code 5 uses this.
    /// </summary>
    public void OpenUrlLoopPopup(string message, string url) {
        OsMsgBox.Show(message, "알림", (bool isOk) => {
            if (url != null)
                Application.OpenURL(url);

            OpenUrlLoopPopup(message, url);
        }, "확인", null);
    }

	private IEnumerator WaitForRequest(RequestInfo requestInfo) {
        if (GameManager.isDebug) {
            Debug.Log("OsHttpManager request:" + requestInfo.url);
            Debug.Log("OsHttpManager json:" + "\n" + requestInfo.json);
        }

        NetworkData networkData = null;

        // The key is url + json, so only an identical body sent to the same URL hits. A hit skips
        // the network but still goes through the error handling and FinishRequest below.
        if (requestInfo.cachePolicy != CachePolicy.None) {
            string cacheKey = requestInfo.url + requestInfo.json;
            string cachedResponse = string.Empty;
            if (requestInfo.cachePolicy == CachePolicy.Permanent)
                cachedResponse = ObscuredPrefs.GetString(cacheKey, string.Empty);
            else if (requestInfo.cachePolicy == CachePolicy.Impermanent && this.impermanentCache.ContainsKey(cacheKey))
                cachedResponse = this.impermanentCache[cacheKey];

            // An empty string means a miss, both for the prefs default and for an absent
            // dictionary key.
            if (cachedResponse.Length > 0) {
                JsonReaderSettings readerSettings = new JsonReaderSettings();
                readerSettings.TypeHintName = "__type";
                readerSettings.AddTypeConverter(new CustomConverter());
                JsonReader reader = new JsonReader(cachedResponse, readerSettings);
                networkData = reader.Deserialize<NetworkData>();

                if (GameManager.isDebug) {
                    Debug.Log("OsHttpManager Caching response: " + requestInfo.url);
                }
            }
        }

        if (networkData == null) {
            requestInfo.CreateWWWForRequest();
            yield return (requestInfo.www);
            if (!requestInfo.isCancel) {
                // Response 수신.
                if (GameManager.isDebug) {
                    Debug.Log("OsHttpManager response: " + requestInfo.www.url + " response:" + requestInfo.www.text);
                }

                // Token update
                if (requestInfo.www.responseHeaders.ContainsKey("TOKEN")) {
                    // Any reply carrying TOKEN replaces the token, whatever its error code, and
                    // restarts the sequence so the next subToken uses 1.
                    this.token = requestInfo.www.responseHeaders["TOKEN"];
                    accessSeq = 0;
                }

                // Local failures get negative codes: -1000 when WWW reports an error, and -1001
                // when anything in this block throws, such as a parse failure.
                try {
                    if (requestInfo.www.error == null) {
                        JsonReaderSettings readerSettings = new JsonReaderSettings();
                        readerSettings.TypeHintName = "__type";
                        readerSettings.AddTypeConverter(new CustomConverter());
                        JsonReader reader = new JsonReader(requestInfo.www.text, readerSettings);
                        networkData = reader.Deserialize<NetworkData>();
                        Debug.Log(networkData.errorMessage);
                    }
                    else {
                        networkData = new NetworkData();
                        networkData.errorCode = -1000;
                        networkData.errorMessage = requestInfo.www.error;
                    }
                }
                catch (Exception ex) {
                    networkData = new NetworkData();
                    networkData.errorCode = -1001;
                    networkData.errorMessage = ex.ToString();
                }

                // Only successful replies are cached. The raw text is stored so that a later hit
                // is parsed exactly like a live reply.
                if (networkData.errorCode == (int)NetworkData.ErrorCode.Success && requestInfo.cachePolicy != CachePolicy.None) {
                    string cacheKey = requestInfo.url + requestInfo.json;
                    if (requestInfo.cachePolicy == CachePolicy.Permanent)
                        ObscuredPrefs.SetString(cacheKey, requestInfo.www.text);
                    else if (requestInfo.cachePolicy == CachePolicy.Impermanent)
                        this.impermanentCache[cacheKey] = requestInfo.www.text;
                }

                requestInfo.www.Dispose();
            }
            else {
                // A cancelled request ends here, with no reply to hand on.
                yield break;
            }
        }

        if (networkData.errorCode != (int)NetworkData.ErrorCode.Success) {
            // Every non-success code, including the local -1000 and -1001, is sent to analytics
            // before it is handled.
            SA_Singleton<AndroidGoogleAnalytics>.instance.SendEvent("NetworkError[" + networkData.errorCode + "]", requestInfo.url, "Code", networkData.errorCode, "Message", networkData.errorMessage);

            Debug.Log("OsHttpManager response Error: " + networkData.errorCode + " " + networkData.errorMessage);

            // Codes 1–99 read a url from items. Codes 1–3 and 6–99 end in FinishRequest, while 4
            // resets the game and 5 loops forever; neither of those two hands the reply on, and
            // the request stays at the head.
            if (0 < networkData.errorCode && networkData.errorCode < 100) {
                String url = (String)networkData.items["url"];

                // Opens the url with no popup, then falls through to FinishRequest.
                if (networkData.errorCode == 1) {
                    if (url != null)
                        Application.OpenURL(url);
                }
                else if (networkData.errorCode == 2) {
                    // The delegate runs only after the player closes the popup, which is why the
                    // coroutine stops here; only the confirm button opens the url.
                    OsMsgBox.Show(networkData.errorMessage, "알림", (bool isOk) => {
                        if (isOk && url != null)
                            Application.OpenURL(url);
                        FinishRequest(networkData, requestInfo);
                    }, "확인", "닫기");
                    yield break;
                }
                else if (networkData.errorCode == 3) {
                    // Like code 2, but with a single button, so the url opens however the popup is
                    // closed.
                    OsMsgBox.Show(networkData.errorMessage, "알림", (bool isOk) => {
                        if (url != null)
                            Application.OpenURL(url);
                        FinishRequest(networkData, requestInfo);
                    }, "확인", null);
                    yield break;
                }
                else if (networkData.errorCode == 4) {
                    OsMsgBox.Show(networkData.errorMessage, "알림", (bool isOk) => {
                        if (url != null)
                            Application.OpenURL(url);
                        Singleton<GameManager>.Instance.ResetGame();
                    }, "확인", null);
                    yield break;
                }
                else if (networkData.errorCode == 5) {
                    OpenUrlLoopPopup(networkData.errorMessage, url);
                    yield break; //무한루프.
                }
            }
            else if (100 <= networkData.errorCode && networkData.errorCode < 1000) {
                // System Error.
            }
            else if (networkData.errorCode == -1000) {
                // With needRetry the request stays at the queue head unfinished. The retry button
                // clears isRunning so the next poll sends it again with a fresh WWW, and the other
                // button resets the game. Without needRetry the error goes straight to the
                // delegate.
                if (requestInfo.needRetry) {
                    OsMsgBox.Show("네트웍 오류가 발생하였습니다.\n잠시 후 다시 시도해 주세요.", "오류", (bool isOk) => {
                        if (isOk) {
                            requestInfo.isRunning = false;
                        }
                        else {
                            Singleton<GameManager>.Instance.ResetGame();
                        }
                    }, "재시도", "게임 재시작");
                    yield break;
                }
            }
            else if (networkData.errorCode == -1001) {
                // Same retry flow as -1000, for failures raised while reading the reply.
                if (requestInfo.needRetry) {
                    OsMsgBox.Show("서버 오류가 발생하였습니다.\n잠시 후 다시 시도해 주세요", "오류", (bool isOk) => {
                        if (isOk) {
                            requestInfo.isRunning = false;
                        }
                        else {
                            Singleton<GameManager>.Instance.ResetGame();
                        }
                    }, "재시도", "게임 재시작");
                    yield break;
                }
            }
            else {
                if (GameManager.isDebug) {
                    // There is no yield break here, so the delegate still receives the error at
                    // once while this restart popup is showing.
                    OsMsgBox.Show(networkData.errorMessage + "(" + networkData.errorCode + ")", "오류(DebugBuild)", (bool isOk) => {
                        Singleton<GameManager>.Instance.ResetGame();
                    }, "재시작", null);
                }
            }
        }

        // Reached on success, for codes 1, 6–99 and 100–999, for unlisted codes, and for
        // -1000/-1001 when needRetry is false; in the error cases the delegate gets the error
        // data.
        FinishRequest(networkData, requestInfo);
	}

    /// <summary>
    /// The delegate runs before the dequeue, so a Request made inside it finds the head still
    /// running and waits instead of starting in parallel.
    /// </summary>
    private void FinishRequest(NetworkData networkData, RequestInfo requestInfo) {
        if (requestInfo.onResponseDelegate != null) {
            requestInfo.onResponseDelegate(networkData);
        }

        // The identity check skips the dequeue if CancelAll has already emptied or refilled the
        // queue, so a stale finish can't remove a newer request. RequestInQueue then starts the
        // next request without waiting for the poll.
        if (requestQueue.Count > 0 && requestQueue.Peek() == requestInfo) {
            requestQueue.Dequeue();
            RequestInQueue();
        }
    }
}
