// Stand-in for the AdColony plug-in: no video is ever available, so no callback is ever made.
using System;
using UnityEngine;

public static class AdColony
{
	public static Action<bool> OnVideoFinished = delegate { };
	public static Action<bool, string, int> OnV4VCResult = delegate { };

	public static void Configure(string appVersion, string appId, params string[] zoneIds)
	{
		Debug.Log("[AdColony] Configure " + appId);
	}

	public static bool IsV4VCAvailable(string zoneId) { return false; }

	public static void ShowV4VC(bool popupResult, string zoneId) { Debug.Log("[AdColony] ShowV4VC " + zoneId + ": not available"); }
}
