// Stand-in for the IGAWorks Android plug-in (analytics and the Adpopcorn offerwall): calls are logged; the
// offerwall is not available, so it never opens and never closes.
using System;
using UnityEngine;

namespace IgaworksUnityAOS
{
	public static class IgaworksUnityPluginAOS
	{
		public static Action OnClosedOfferwallPage = delegate { };

		static void Log(string call) { Debug.Log("[Igaworks] " + call); }

		public static void InitPlugin() { Log("InitPlugin"); }

		public static class Common
		{
			public static void startApplication() { Log("startApplication"); }
			public static void setUserId(string userId) { Log("setUserId " + userId); }
			public static void startSession() { Log("startSession"); }
			public static void endSession() { Log("endSession"); }
		}

		public static class Adpopcorn
		{
			public static void setAdpopcornOfferwallEventListener() { Log("setAdpopcornOfferwallEventListener"); }
			public static void openOfferwall() { Log("openOfferwall: not available"); }
		}
	}
}
