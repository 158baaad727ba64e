using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Banner under the top panel that shows one toast for a few seconds; a newer toast replaces the
/// current one and restarts the time.
/// </summary>
public class ToastBanner : MonoBehaviour {
    public Image iconImage;
    public Text titleText;
    public Text messageText;

    float remainTime;

    public void ShowToast(Sprite icon, string title, string message, Color titleColor, Color messageColor) {
        iconImage.sprite = icon;
        iconImage.gameObject.SetActive(icon != null);
        titleText.text = title;
        titleText.color = titleColor;
        messageText.text = message;
        messageText.color = messageColor;
        remainTime = 3f;
        gameObject.SetActive(true);
    }

    void Update() {
        remainTime -= Time.deltaTime;
        if (remainTime <= 0) {
            gameObject.SetActive(false);
        }
    }
}
