// Stand-in for Stan's Assets Android Native: the plug-in's settings asset.
public class AndroidNativeSettings
{
	public static readonly AndroidNativeSettings Instance = new AndroidNativeSettings();

	public UnityEngine.Object PushNotificationIcon = new UnityEngine.Object { name = "notification_icon" };
	public string GCM_SenderId = "";
}
