/*
 * Shows the opening cartoon only on the first run, recording that in obscured prefs, then fades
 * in. After the fade it subscribes to login success and starts the login two seconds later. On
 * success it unsubscribes, shows the loading panel and fades out to TowerScene.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System.Collections;

public class IntroScene : SceneSingleton<IntroScene> {
	public FadeInOutPanel fadeInOutPanel;

    void Awake() {
        Singleton<GameManager>.PrepareInstance();
    }

    void Start() {
        if (ObscuredPrefs.GetBool("CartoonOpening") == false) {
            // The flag is saved before the cartoon plays, so quitting during the cartoon still
            // skips it on the next run.
            ObscuredPrefs.SetBool("CartoonOpening", true);
            CartoonViewer.Show("Opening", () => {
                FadeIn();
            });
        } else {
            FadeIn();
        }
    }

    void FadeIn() {
        fadeInOutPanel.FadeIn(() => {
            AccountManager.LoginSuccessEvent += LoginSuccessEvent;
            StartCoroutine(StartLogin());
        });
    }

    IEnumerator StartLogin() {
        yield return new WaitForSeconds(2);
        AccountManager.Instance.BeginLogin();
    }

    void LoginSuccessEvent(Datas.Account account) {
        // Unsubscribing first keeps this handler from running again on later logins through the
        // static event.
        AccountManager.LoginSuccessEvent -= LoginSuccessEvent;
        PrefabSingleton<LodingPanel>.Instance.StartProcess();
        fadeInOutPanel.FadeOut("TowerScene");
    }


    void Update() {
        
    }
}
