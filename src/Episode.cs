/*
 * One episode tile that shows the cartoon icon for its key. While the matching upgrade level is 0
 * or below, an overlay covers the icon and states the honor required. The view button opens the
 * cartoon viewer for the key.
 */
using Datas;
using UnityEngine;
using UnityEngine.UI;

public class Episode : MonoBehaviour {
	public Image image;
	public Transform dimTransform;
	public Text dimText;

	private int limitHonor;
	private string episodeKey;

    public void SetEpisode(string episodeKey, int limitHonor) {
		this.limitHonor = limitHonor;
	    this.episodeKey = episodeKey;

		image.sprite = Resources.Load<Sprite>("Cartoon/cartoon_" + episodeKey + "_Icon");

		UpdateUI();
	}

	private void UpdateUI() {
		UpgradeBase upgradeBase = UpgradeBase.GetUpgradeBase(episodeKey);
		// When no upgrade entry exists for the key, the tile is shown unlocked.
		if (upgradeBase != null && upgradeBase.currentLevel <= 0) {
			dimTransform.gameObject.SetActive(true);
			dimText.text = "명성 " + limitHonor + "\n달성";
		} else {
			dimTransform.gameObject.SetActive(false);
		}
	}

	public void OnEnable() {
		// OnEnable can run before SetEpisode, when no key has been set yet.
		if (episodeKey != null) { 
			UpdateUI();
		}
	}

    public void TouchedViewButton() {
        CartoonViewer.Show(episodeKey, () => { });
    }
}
