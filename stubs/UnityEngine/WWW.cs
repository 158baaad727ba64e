// Stand-in for the Unity engine: WWW (a real HTTP request on a background thread) and Social (a local player).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        HttpWebRequest request;
        volatile bool done;
        int disposed;

        public string url { get; }
        public bool isDone { get { return done; } }
        public string text { get; private set; } = "";
        public string error { get; private set; }
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();

        // POST when postData is given, else GET.
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Interlocked.Increment(ref EngineHost.wwwInFlight);
            new Thread(() => Fetch(postData, headers)) { IsBackground = true }.Start();
        }

        void Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            HttpWebResponse response = null;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                if (disposed != 0) throw new WebException("Aborted");
                if (request.RequestUri.IsLoopback) request.Proxy = null;
                // Requests fail after 30 seconds here, while Unity's WWW sets no time limit of its
                // own.
                request.Timeout = 30000;
                foreach (var h in headers ?? new Dictionary<string, string>())
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) request.ContentType = h.Value;
                    else request.Headers[h.Key] = h.Value;
                if (postData != null)
                {
                    request.Method = "POST";
                    if (request.ContentType == null) request.ContentType = "application/x-www-form-urlencoded";
                    using (Stream s = request.GetRequestStream()) s.Write(postData, 0, postData.Length);
                }
                try { response = (HttpWebResponse)request.GetResponse(); }
                catch (WebException e) when (e.Response != null)
                {
                    response = (HttpWebResponse)e.Response;
                    error = (int)response.StatusCode + " " + response.StatusDescription;
                }
                responseHeaders["STATUS"] = "HTTP/" + response.ProtocolVersion + " " + (int)response.StatusCode + " " + response.StatusDescription;
                foreach (string key in response.Headers.AllKeys) responseHeaders[key.ToUpperInvariant()] = response.Headers[key];
                using (var reader = new StreamReader(response.GetResponseStream())) text = reader.ReadToEnd();
            }
            catch (Exception e)
            {
                if (error == null) error = disposed != 0 ? "Aborted" : e.Message;
            }
            finally
            {
                response?.Close();
                done = true;
                Interlocked.Decrement(ref EngineHost.wwwInFlight);
            }
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref disposed, 1) == 0 && !done) request?.Abort();
        }
    }

    public static class Social
    {
        public static ILocalUser localUser { get; internal set; } = new LocalUser();
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("Social.ReportScore " + board + ": " + score);
            callback?.Invoke(localUser.authenticated);
        }
    }

    // Signs in at once: id and name from SOCIAL_USER_ID / SOCIAL_USER_NAME, else from the machine.
    sealed class LocalUser : ILocalUser
    {
        public bool authenticated { get; private set; }
        public string id { get; private set; }
        public string userName { get; private set; }
        public void Authenticate(Action<bool> callback)
        {
            id = Environment.GetEnvironmentVariable("SOCIAL_USER_ID") ?? "local-" + SystemInfo.deviceUniqueIdentifier.Substring(0, 12);
            userName = Environment.GetEnvironmentVariable("SOCIAL_USER_NAME") ?? Environment.UserName;
            authenticated = true;
            callback?.Invoke(true);
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
        string id { get; }
        string userName { get; }
    }
}
