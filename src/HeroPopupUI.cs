/*
 * Shows a balloon over a hero with its name, buff icon and three desire bars. Show fills the
 * balloon and hides the monster and structure popups, so only one of them is open. Update
 * refreshes the bars each frame and hides the balloon once the hero or its sprite is gone. Hide
 * clears the hero.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Datas;


public class HeroPopupUI : FollowTransformUI {
    public Text balloonTitle;
    public Image buffIconImage;
    public Hero hero;
    public Animator animator;

    List<Image> desireBars = new List<Image> ();
    List<Image> desireBarBacks = new List<Image> ();

    /// <summary>
    /// Bars are matched to hero.desires by index, so the lists keep the order food, toilet, rest.
    /// </summary>
    void Awake () {
        desireBarBacks.Add (transform.FindChild ("Back/Panel/DesireFood/BarBack").GetComponent<Image> ());
        desireBarBacks.Add (transform.FindChild ("Back/Panel/DesireToilet/BarBack").GetComponent<Image> ());
        desireBarBacks.Add (transform.FindChild ("Back/Panel/DesireRest/BarBack").GetComponent<Image> ());

        desireBars.Add (transform.FindChild ("Back/Panel/DesireFood/BarBack/Bar").GetComponent<Image> ());
        desireBars.Add (transform.FindChild ("Back/Panel/DesireToilet/BarBack/Bar").GetComponent<Image> ());
        desireBars.Add (transform.FindChild ("Back/Panel/DesireRest/BarBack/Bar").GetComponent<Image> ());
    }

    void Update () {
        if (hero == null || hero.sprite == null) {
            Hide ();
            return;
        }

        for (int i = 0; i < hero.desires.Count; i++) {
            // A desire of 5 fills the bar; 2.5 fills half and turns the back yellow (1,1,0), while
            // 1 gives fill 0.2 and green 0.4, a red-orange.
            var value = hero.desires [i] / 5f;
            desireBars [i].fillAmount = value;
            var barValue = value * 2;
            if (barValue > 1)
                barValue = 1;
            desireBarBacks [i].color = new Color (1, barValue, 0, 1);
        }
    }

    public void TouchedDetailButton () {
        BottomPanel.Instance.ShowCharacterInfoPanel (hero);
    }

    public void Show (Hero hero, Transform targetTransform) {
        this.hero = hero;
        this.targetTransform = targetTransform;
        gameObject.SetActive (true);
        // Runs Update at once so the bars are current on the first frame, and hides again if the
        // hero has no sprite.
        Update ();
        balloonTitle.text = string.Empty;
        // miniCount 1 adds one prefix, 2 or more a longer one, 0 none.
        if (hero.miniCount == 1)
            balloonTitle.text = "미니 ";
        else if (hero.miniCount >= 2)
            balloonTitle.text = "미니미니 ";
        balloonTitle.text += hero.name;
        // Legend heroes get a further prefix, and the whole title is wrapped in a rich-text colour
        // tag.
        if (hero.isLegend)
            balloonTitle.text = "<color=#AA3333>전설의 " + balloonTitle.text + "</color>";
        buffIconImage.sprite = ResourceManager.Instance.GetBuffSprite (hero.buffType.ToString ());

        TowerCanvas.Instance.monsterPopupUI.Hide ();
        TowerCanvas.Instance.structurePopupUI.Hide ();

        animator.SetTrigger ("Show");
    }


    public void Hide () {
        gameObject.SetActive (false);
        this.hero = null;
    }
}
