/*
 * Spawns a viewer that pages through numbered cartoon sprites and pauses the game while it is
 * open. Show loads frames until a numbered load fails. Each NextCartoon call then advances one
 * frame. After the last frame it runs the completion callback, resets the time scale to 1 and
 * destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System;

public class CartoonViewer : MonoBehaviour {
    [HideInInspector]
    public Action completedAction = () => { };
    public Image cartoonImage;

    [HideInInspector]
    public List<Sprite> cartoonSprites = new List<Sprite>();

    [HideInInspector]
    public int currentCartoonIndex;

	public static void Show(string cartoonName, Action completedAction) {
        GameObject cartoonViewerPrefab = Resources.Load<GameObject>("Prefabs/UI/CartoonViewer");
        GameObject cartoonViewerObject = GameObject.Instantiate(cartoonViewerPrefab);
        CartoonViewer cartoonViewer = cartoonViewerObject.GetComponent<CartoonViewer>(); 
        cartoonViewer.completedAction = completedAction;

        // Frames start at 1 and must be contiguous, since any gap ends the sequence. With no
        // frames, the first NextCartoon call completes at once.
        int index = 1;
        while (true) {
            Sprite cartoonSprite = Resources.Load<Sprite>("Cartoon/cartoon_" + cartoonName + index);
            if (cartoonSprite == null) {
                break;
            }
            cartoonViewer.cartoonSprites.Add(cartoonSprite);
            index++;
        }

        // Starting at -1 lets the first NextCartoon call show frame 0.
        cartoonViewer.currentCartoonIndex = -1;
        cartoonViewer.NextCartoon();
	}
	
    public void NextCartoon() {
        currentCartoonIndex++;
        if (currentCartoonIndex > cartoonSprites.Count - 1) {
            completedAction();
            Time.timeScale = 1;
            Destroy(gameObject);
        } else {
            cartoonImage.sprite = cartoonSprites[currentCartoonIndex];
            Time.timeScale = 0;
        }
    }
}
