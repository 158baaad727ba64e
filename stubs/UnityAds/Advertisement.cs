// Stand-in for Unity Ads: no ad is ever ready; a show is answered Failed.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public static bool IsReady(string placementId) { return false; }

		public static void Show(string placementId, ShowOptions options)
		{
			Debug.Log("[UnityAds] Show " + placementId + ": not ready");
			if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Failed);
		}
	}
}
