/*
 * Shows icons for three player buffs and their remaining time, polling the player data every half
 * second. Awake hides all three icons, and OnEnable starts a coroutine that loops for as long as
 * the object stays active. Unity stops that coroutine when the object is disabled, and the next
 * enable starts a fresh one.
 */
using Datas;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BuffPanel : MonoBehaviour {
    public Image reputationBuffImage;
    public Image keyBuffImage;
    public Image honorBuffImage;
    public Text reputationText;
    public Text keyText;
    public Text honorText;

    void Awake() {
        reputationBuffImage.gameObject.SetActive(false);
        keyBuffImage.gameObject.SetActive(false);
        honorBuffImage.gameObject.SetActive(false);
    }

    void OnEnable() {
        StartCoroutine(UpdateUI());
    }

    IEnumerator UpdateUI() {
        while (true) {
            // The wait comes before the first check, so the icons stay hidden for half a second
            // after each enable.
            yield return new WaitForSeconds(0.5f);

            if (DataManager.Instance.player.reputationBuffRemainTime > 0) {
                reputationBuffImage.gameObject.SetActive(true);
                // Divides the remaining value by 60 and rounds up, so 61 gives 2 and 30 gives 1; a
                // buff with any time left never reads 0.
                reputationText.text = System.Math.Ceiling(DataManager.Instance.player.reputationBuffRemainTime / 60d) + "분";
            } else {
                reputationBuffImage.gameObject.SetActive(false);
            }

            if (DataManager.Instance.player.keyBuffRemainTime > 0) {
                keyBuffImage.gameObject.SetActive(true);
                keyText.text = System.Math.Ceiling(DataManager.Instance.player.keyBuffRemainTime / 60d) + "분";
            } else {
                keyBuffImage.gameObject.SetActive(false);
            }

            if (DataManager.Instance.player.honorBuffRemainTime > 0) {
                honorBuffImage.gameObject.SetActive(true);
                honorText.text = System.Math.Ceiling(DataManager.Instance.player.honorBuffRemainTime / 60d) + "분";
            } else {
                honorBuffImage.gameObject.SetActive(false);
            }
        }
    }
}
