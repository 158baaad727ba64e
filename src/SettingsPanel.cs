using CodeStage.AntiCheat.ObscuredTypes;
using Datas;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Settings on the front board: music and sound mute (read again at game start), the push alarm
/// (sent with the next login), a save that shows its result, and the error report mail.
/// </summary>
public class SettingsPanel : MonoBehaviour {
    public Button musicButton;
    public Button soundButton;
    public Button alarmButton;
    public Button saveButton;
    public Button reportButton;
    public string reportMailAddress = "support@example.com";

    void Awake() {
        musicButton.onClick.AddListener(TouchedMusicButton);
        soundButton.onClick.AddListener(TouchedSoundButton);
        alarmButton.onClick.AddListener(TouchedAlarmButton);
        saveButton.onClick.AddListener(TouchedSaveButton);
        reportButton.onClick.AddListener(TouchedReportButton);
    }

    void OnEnable() {
        UpdateButtonTexts();
    }

    void UpdateButtonTexts() {
        musicButton.transform.Find("Text").GetComponent<Text>().text = ObscuredPrefs.GetBool("MuteMusic") ? "배경음 꺼짐" : "배경음 켜짐";
        soundButton.transform.Find("Text").GetComponent<Text>().text = ObscuredPrefs.GetBool("MuteSound") ? "효과음 꺼짐" : "효과음 켜짐";
        alarmButton.transform.Find("Text").GetComponent<Text>().text = PlayerPrefs.GetInt("AlarmOn", 1) == 1 ? "푸시알림 켜짐" : "푸시알림 꺼짐";
    }

    public void TouchedMusicButton() {
        bool mute = !ObscuredPrefs.GetBool("MuteMusic");
        ObscuredPrefs.SetBool("MuteMusic", mute);
        PrefabSingleton<ResourceManager>.Instance.MuteMusic(mute);
        ChangedSettings();
    }

    public void TouchedSoundButton() {
        bool mute = !ObscuredPrefs.GetBool("MuteSound");
        ObscuredPrefs.SetBool("MuteSound", mute);
        PrefabSingleton<ResourceManager>.Instance.MuteSound(mute);
        ChangedSettings();
    }

    public void TouchedAlarmButton() {
        PlayerPrefs.SetInt("AlarmOn", PlayerPrefs.GetInt("AlarmOn", 1) == 1 ? 0 : 1);
        ChangedSettings();
    }

    void ChangedSettings() {
        PlayerPrefs.Save();
        UpdateButtonTexts();
        GameManager.ChangedSettingsEvent();
    }

    public void TouchedSaveButton() {
        SceneSingleton<DataManager>.Instance.SaveWithServer(true);
    }

    /// <summary>
    /// The mail carries the account id and the version, so a report can be matched to the server's
    /// records.
    /// </summary>
    public void TouchedReportButton() {
        string body = "계정번호: " + Singleton<AccountManager>.Instance.account.id + "\n버전: " + Singleton<GameManager>.Instance.buildInfo.versionName + "\n\n문의내용:\n";
        Application.OpenURL("mailto:" + reportMailAddress + "?subject=" + System.Uri.EscapeDataString("[오류신고]") + "&body=" + System.Uri.EscapeDataString(body));
    }
}
