/*
 * Splash scene that makes sure the GameManager exists on Awake. It fades in, waits two seconds
 * after the fade ends, then fades out into IntroScene.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;

public class CompanyScene : SceneSingleton<CompanyScene> {
	public FadeInOutPanel fadeInOutPanel;
    
    void Awake() {
        Singleton<GameManager>.PrepareInstance();
    }

    void Start() {
        fadeInOutPanel.FadeIn(() => {
            StartCoroutine(StartIntro());
        });
    }

    IEnumerator StartIntro() {
        yield return new WaitForSeconds(2);
        fadeInOutPanel.FadeOut("IntroScene");
    }
}
