/*
 * Credits a treasure to the player and shows a floating amount popup over a target transform.
 * GoldUp does all the bookkeeping and popup setup in one call, and the popup removes itself two
 * seconds after being enabled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Datas;


public class GoldUpUI : FollowTransformUI {
    public Text priceText;
    public Image moneyImage;
    public Animator animator;

    public static GoldUpUI GoldUp (Transform targetTransform, double value, Player.Treasure treasureType = Player.Treasure.Gold) {
        if (treasureType == Player.Treasure.TreasureKey) {
            var player = SceneSingleton<DataManager>.Instance.player;
            // The lifetime key total counts the value before the buff; while the key buff has time
            // left, the credited and shown amount doubles, e.g. 3 keys add 3 to the total but
            // credit and show 6.
            player.totalKeyCount += value;
            value = value * (SceneSingleton<DataManager>.Instance.player.keyBuffRemainTime > 0 ? 2 : 1);
        }
        if (treasureType == Player.Treasure.Gold) {
            var player = SceneSingleton<DataManager>.Instance.player;
            // Gold is counted and credited as given, with no buff.
            player.totalGoldCount += value;
        }
        SceneSingleton<DataManager>.Instance.player.AddTreasure (value, treasureType);
        var go = TowerCanvas.Instance.InstantiateGoldUpUI ();
        GoldUpUI goldUpUI = go.GetComponent<GoldUpUI> ();
        goldUpUI.targetTransform = targetTransform;
        goldUpUI.moneyImage.sprite = ResourceManager.Instance.GetTreasureSprite (treasureType);
        goldUpUI.priceText.text = CurrencyConverter.ToExtensionCurrencyString (value);
        goldUpUI.priceText.color = SceneSingleton<TopPanel>.Instance.GetTreasureColor (treasureType);
        goldUpUI.animator.SetTrigger ("GoldUp");
        return goldUpUI;
    }

    /// <summary>
    /// The timer starts on every enable, so each reuse of the object gets a full two seconds.
    /// </summary>
    void OnEnable () {
        StartCoroutine (EndAnimation ());
    }

    IEnumerator EndAnimation () {
        yield return new WaitForSeconds (2);

        gameObject.DestroyAPS ();
    }
}
