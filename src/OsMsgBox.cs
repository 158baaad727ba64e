/*
 * Builds a modal message box from a prefab and routes its button presses to one callback. Show
 * fills the texts and wires the OK button and an optional cancel button; each press reports true
 * or false to the callback and then destroys the box. The back key replays whichever button
 * applies, and disabling the object strips the listeners.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class OsMsgBox : MonoBehaviour, IPressedBackKey {
	public Text titleText;
	public Text contentText;
	public Text okText;
	public Text cancelText;
	public RectTransform okButtonTransform;
	public RectTransform cancelButtonTransfrom;
	public Button okButton;
	public Button cancelButton;

	void Awake () {
	}

	// Use this for initialization
	void Start () {
	
	}
	
	void OnEnable () {

	}

	void OnDisable () {
		// The listeners hold the callback closures, so clearing them here means a destroyed box
		// keeps none of them alive.
		okButton.onClick.RemoveAllListeners();
		cancelButton.onClick.RemoveAllListeners();
	}
		
	// Update is called once per frame
	void Update () {
	
	}

	public static OsMsgBox Show (string content, string title = "알림", Action<bool> callback = null, string ok = "확인", string cancel = null) {
		GameObject OsMsgBoxObject = Instantiate(Resources.Load<GameObject>("Prefabs/UI/OsMsgBox"));
		OsMsgBox osMsgBox = OsMsgBoxObject.GetComponent<OsMsgBox>();
		osMsgBox.titleText.text = title;
		osMsgBox.contentText.text = content;
		osMsgBox.okText.text = ok;
		osMsgBox.okButton.onClick.AddListener(delegate
			{
				if(callback != null) {
					callback.Invoke(true);
				}
				Destroy(OsMsgBoxObject);
			});

		// A null cancel label gives a one-button box whose callback can only receive true.
		if(cancel != null) {
			osMsgBox.cancelButtonTransfrom.gameObject.SetActive(true);
			osMsgBox.cancelText.text = cancel;
			osMsgBox.cancelButton.onClick.AddListener(delegate
				{
					if(callback != null) {
						callback.Invoke(false);
					}
					Destroy(OsMsgBoxObject);
				});
		}
		else {
			osMsgBox.cancelButtonTransfrom.gameObject.SetActive(false);
		}
		return osMsgBox;
	}

	public static OsMsgBox ShowOkCancel (string content, string title, Action<bool> callback) {
		return Show(content, title, callback, "확인", "취소");
	}

	/// <summary>
	/// Destroys the box without invoking the callback.
	/// </summary>
	public void Close() {
		Destroy(gameObject);
	}

	public bool OnPressedBackKey() {
		if(cancelButton.gameObject.activeSelf) {
			cancelButton.onClick.Invoke();
		}
		else {
			okButton.onClick.Invoke();
		}
		return true;
	}
}
