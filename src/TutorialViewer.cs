/*
 * Shows tutorial cartoons one at a time over a paused game. Show creates the viewer, loads
 * numbered sprites until one is missing and displays the first. Each NextCartoon call advances one
 * image. Past the last image it runs the completion action, sets the time scale back to 1 and
 * destroys the viewer.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class TutorialViewer : MonoBehaviour {

    [HideInInspector]
    public Action completedAction = delegate () {};
    public Image cartoonImage;
    [HideInInspector]
    public int currentCartoonIndex;

    [HideInInspector]
    public List<Sprite> cartoonSprites = new List<Sprite>();
    
    public static void Show (Action completedAction) {
        GameObject obj = Resources.Load<GameObject>("Prefabs/UI/TutorialViewer");
        TutorialViewer viewer = Instantiate(obj).GetComponent<TutorialViewer>();
        viewer.completedAction = completedAction;
        // Numbering starts at 1 and stops at the first gap, so with files 1, 2 and 4 present only
        // two cartoons load.
        int count = 1;
        while (true) {
            Sprite sprite = Resources.Load<Sprite>("Tutorial/tutorial" + count);
            if (sprite == null) {
                break;
            }
            viewer.cartoonSprites.Add(sprite);
            count++;
        }
        // Starting at -1 lets the NextCartoon call below land on index 0. With no sprites loaded,
        // that call completes at once.
        viewer.currentCartoonIndex = -1;
        viewer.NextCartoon();
    }
    
    public void NextCartoon () {
        currentCartoonIndex++;
        if (currentCartoonIndex > cartoonSprites.Count - 1) {
            completedAction();
            Time.timeScale = 1.0f;
            Destroy(gameObject);
        } else {
            cartoonImage.sprite = cartoonSprites[currentCartoonIndex];
            Time.timeScale = 0.0f;
        }
    }
}
