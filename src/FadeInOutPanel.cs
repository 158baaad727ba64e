/*
 * Fades the attached Image over half a second and then runs a caller's callback. FadeIn goes from
 * opaque to clear and deactivates the object when done; FadeOut goes from clear to opaque and
 * leaves the object active. The string overload of FadeOut also loads a scene one second after the
 * fade starts.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

public class FadeInOutPanel : MonoBehaviour {
    private Image fadeImage;

    /// <summary>
    /// Each fade replaces this callback, so a coroutine calls whichever callback the latest fade
    /// set.
    /// </summary>
    private System.Action FadeEndEvent = () => {};

    void Awake() {
        fadeImage = GetComponent<Image>();
    }

    void OnEnable () {
    }

    public void FadeInReady() {
        gameObject.SetActive(true);
        fadeImage.enabled = true;
        fadeImage.canvasRenderer.SetAlpha(1f);
    }

    public void FadeIn(System.Action fadeEndEvent) {
        FadeEndEvent = fadeEndEvent;

        gameObject.SetActive(true);
        fadeImage.enabled = true;
        fadeImage.canvasRenderer.SetAlpha(1f);
        fadeImage.CrossFadeAlpha(0.0f, 0.5f, false);
        StartCoroutine(StartSetActive(false));
    }

    IEnumerator StartSetActive(bool active) {
        // Matches the 0.5 s CrossFadeAlpha duration, so the object is toggled only once the fade
        // has finished.
        yield return new WaitForSeconds(0.5f);

        gameObject.SetActive(active);
        if (FadeEndEvent != null) {
            FadeEndEvent();
        }
    }

    public void FadeOut(string levelName) {
        FadeOut(() => {});
        StartCoroutine(LoadLevel(levelName));
    }

    IEnumerator LoadLevel(string levelName) {
        // Waits 1 s, longer than the 0.5 s fade, so the screen is fully covered before the scene
        // loads.
        yield return new WaitForSeconds(1f);

        AsyncOperation async = Application.LoadLevelAsync(levelName);
        yield return async;
    }

    public void FadeOut(System.Action fadeEndEvent) {
        FadeEndEvent = fadeEndEvent;

        gameObject.SetActive(true);
        fadeImage.enabled = true;
        fadeImage.canvasRenderer.SetAlpha(0f);
        fadeImage.CrossFadeAlpha(1.0f, 0.5f, false);
        StartCoroutine(StartSetActive(true));
    }
}
