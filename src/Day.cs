/*
 * One cell of a daily reward calendar. Init stores the day and the diamond count and picks the
 * small background below 100 diamonds, or the big one from 100 up. Check toggles the check mark.
 */
using UnityEngine;
using UnityEngine.UI;

public class Day : MonoBehaviour {
    public int day;
    public int diamond;
    public Text dayText;
    public Text diamondText;
    public Sprite smallBack;
    public Sprite bigBack;
    public Image background;
    public Image checkImage;

    public void Init(int day, int diamond) {
        this.day = day;
        this.diamond = diamond;

        if (diamond < 100) {
            background.sprite = smallBack;
        } else {
            background.sprite = bigBack;
        }

        dayText.text = day.ToString();
        diamondText.text = "X " + diamond.ToString();
    }

    public void Check(bool check) {
        checkImage.enabled = check;
    }
    
}
