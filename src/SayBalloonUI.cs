/*
 * A speech balloon. Say gets an instance from TowerCanvas, sets the transform to follow and the
 * text, activates it and returns it so the caller can later call Stop, which disposes of it
 * through DestroyAPS.
 */
using UnityEngine;
using UnityEngine.UI;

public class SayBalloonUI : FollowTransformUI
{
    public Text balloonText;

    public static SayBalloonUI Say(string text, Transform targetTransform)
    {
        var go = SceneSingleton<TowerCanvas>.Instance.InstantiateSayBalloonUI();
        SayBalloonUI sayBalloonUI = go.GetComponent<SayBalloonUI>();
        sayBalloonUI.targetTransform = targetTransform;
        sayBalloonUI.balloonText.text = text;

        go.SetActive(true);

        return sayBalloonUI;
    }

    public void Stop()
    {
        gameObject.DestroyAPS();
    }

    void OnEnable()
    {
    }
}
