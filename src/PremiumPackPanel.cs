/*
 * Decides when to offer the premium pack and starts its purchase. The display count in
 * ObscuredPrefs goes up on every enable, and NeedShow reads it.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;

public class PremiumPackPanel : MonoBehaviour {

	public bool NeedShow () {
		UpgradeBase devilPet = UpgradeBase.GetUpgradeBase ("DevilFlyPet");
		UpgradeBase devilBody = UpgradeBase.GetUpgradeBase ("DevilBody");
		UpgradeBase premiumBase = UpgradeBase.GetUpgradeBase ("Premium");
		// Offered only while neither devil upgrade is maxed and premium is still level 0. At honor
		// 150 or 250 up to five displays are allowed. Above 250, honor must end in 5 (such as 265)
		// and the count must still be zero.
		if (!devilPet.isMaxLevel() && !devilBody.isMaxLevel() && premiumBase.currentLevel ==0) {
			if ((int)DataManager.Instance.player.honor == 150 || (int)DataManager.Instance.player.honor == 250) {
				int cnt = ObscuredPrefs.GetInt ("PremiumShowCnt", 0);
				if (cnt < 5) {
					return true;
				}

			}

			if ((int)DataManager.Instance.player.honor > 250 && (int)DataManager.Instance.player.honor%10 == 5) {
				int cnt = ObscuredPrefs.GetInt ("PremiumShowCnt", 0);
				if (cnt <= 0) {
					return true;
				}

			}

		}
		return false;
	}

	// Use this for initialization
	void OnEnable () {
		int cnt = ObscuredPrefs.GetInt ("PremiumShowCnt", 0);
		ObscuredPrefs.SetInt ("PremiumShowCnt", ++cnt);
	}

	public void TouchedBuyButton () {
		GoogleProductTemplate purchase = PurchaseManager.Instance.GetProduct ("premium", false);
		if (purchase != null) {
			PurchaseManager.Instance.Purchase (purchase.SKU);
		}
	}

}
