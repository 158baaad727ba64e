// Stand-in for Stan's Assets Android Native: Google Cloud Messaging. The device registers with a local id
// (answered on the next frame, as the real service answers later); there is no message unless a test sets one.
using System;
using System.Collections;
using UnityEngine;

public class GoogleCloudMessageService : SA_Singleton<GoogleCloudMessageService>
{
	public static Action<GP_GCM_RegistrationResult> ActionCMDRegistrationResult = delegate { };
	public static Action<string> ActionCouldMessageLoaded = delegate { };

	public string registrationId { get; private set; }
	// The last push message; tests may set one.
	public string lastMessage = "";

	public void InitPushNotifications(string smallIcon, string sound, bool vibration, bool showWhenAppForeground, bool replaceOldNotificationWithNew)
	{
		Debug.Log("[GCM] InitPushNotifications " + smallIcon);
	}

	public void RgisterDevice()
	{
		StartCoroutine(Register());
	}

	IEnumerator Register()
	{
		yield return null;
		registrationId = "local-" + SystemInfo.deviceUniqueIdentifier;
		Debug.Log("[GCM] registered " + registrationId);
		ActionCMDRegistrationResult(new GP_GCM_RegistrationResult(registrationId));
	}

	public void LoadLastMessage() { ActionCouldMessageLoaded(lastMessage); }

	public void RemoveLastMessageInfo() { lastMessage = ""; }
}

public class GP_GCM_RegistrationResult
{
	public readonly string RegistrationDeviceId;
	public GP_GCM_RegistrationResult(string id) { RegistrationDeviceId = id; }
}
