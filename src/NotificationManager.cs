/*
 * Registers the device for Google Cloud Messaging push, keeps its registration id, and handles the
 * last received push when the app resumes with a logged-in account. A message is read as key=value
 * pairs. Its type picks a server reward request, a notice box or a confirm box; alert gives the
 * text, and url gives an optional link. Handling happens only while a game is in play, and only
 * then is the stored message removed, so a message that arrives outside play stays for a later
 * check.
 */
using UnityEngine;


public class NotificationManager : Singleton<NotificationManager>
{
    public string notificationId = "";

    public void Awake()
    {
        DontDestroyOnLoad(this);

        GoogleCloudMessageService.instance.InitPushNotifications(
                AndroidNativeSettings.Instance.PushNotificationIcon.name,
                "",
                true,
                false,
                true
            );
    }

    public void Start()
    {
        AndroidNativeSettings.Instance.GCM_SenderId = "YOUR_GCM_SENDER_ID";
        GoogleCloudMessageService.instance.RgisterDevice();
        GoogleCloudMessageService.ActionCMDRegistrationResult += OnRegstred;
        GoogleCloudMessageService.ActionCouldMessageLoaded += OnMessageLoaded;

        GoogleCloudMessageService.instance.transform.SetParent(this.transform);
    }

    private void OnRegstred(GP_GCM_RegistrationResult registrationResult)
    {
        // Stays empty until registration reports back.
        notificationId = GoogleCloudMessageService.instance.registrationId;
        Debug.Log("OnRegstred Noti:" + notificationId);
    }

    public void CheckPushNotification()
    {
        Debug.Log("CheckPushNotification");
        GoogleCloudMessageService.instance.LoadLastMessage();
    }

    /// <summary>
    /// Finds paramName followed by '=' and returns the text up to the next comma, or up to '}' for
    /// the last pair. Example: for "{type=notice, alert=Hi, url=x}", type gives "notice" and url
    /// gives "x". An absent key gives an empty string.
    /// </summary>
    string ParseMessage(string message, string paramName)
    {
        int start = message.IndexOf(paramName + "=");
        if (start >= 0)
        {
            start += paramName.Length + 1;
            int end = message.IndexOf(",", start);
            if (end < 0)
            {
                end = message.IndexOf("}", start);
            }

            string result = message.Substring(start, end - start);

            return result;
        }

        return string.Empty;
    }

    void OnMessageLoaded(string lastMessage)
    {
        Debug.Log("OnNotificationMessageLoaded: " + GoogleCloudMessageService.instance.lastMessage);

        // Empty stored text means there is no pending push.
        if(GoogleCloudMessageService.instance.lastMessage.Length == 0)
        {
            return;
        }

        if (Singleton<GameManager>.Instance.isInPlay)
        {
            string type = ParseMessage(lastMessage, "type");
            string alertText = ParseMessage(lastMessage, "alert");
            Debug.Log("Message Type : " + type);
            Debug.Log("Message Alert : " + alertText);

            if (type == "reward")
            {
                Singleton<AccountManager>.Instance.RequestReward("push");
            }
            else if (type == "notice")
            {
                string url = ParseMessage(lastMessage, "url");

                OsMsgBox.Show(alertText, "알림", isOk =>
                {
                    // A notice opens its url when the box is dismissed with either answer,
                    // provided a url was sent.
                    if (url != null && url.Length != 0)
                    {
                        Application.OpenURL(url);
                    }
                }, "확인", null);
            }
            else if (type == "confirm")
            {
                string url = ParseMessage(lastMessage, "url");
                
                OsMsgBox.Show(alertText, "알림", isOk =>
                {
                    // Only the OK answer opens the url; the second button just closes the box.
                    if (isOk == true && url != null && url.Length != 0)
                    {
                        Application.OpenURL(url);
                    }
                }, "확인", "닫기");
            }

            GoogleCloudMessageService.instance.RemoveLastMessageInfo();
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Checks for a pending push on every resume, but only for a logged-in account.
        if (Singleton<AccountManager>.Instance.isLogin)
        {
            if (pauseStatus == false)
            {
                CheckPushNotification();
            }
        }
    }
}
