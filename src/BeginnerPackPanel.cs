/*
 * Decides whether to offer the beginner pack, and starts its purchase. No offer is made once
 * DevilPet is at max level or the Beginner upgrade is owned. Otherwise the offer appears only at
 * exactly 80 honor with no rebirths, or exactly 30 honor with three or fewer rebirths.
 */
using UnityEngine;
using Datas;

public class BeginnerPackPanel : MonoBehaviour {

    public bool NeedShow()
    {
        if (UpgradeBase.GetUpgradeBase("DevilPet", false).isMaxLevel())
            return false;

		if (Datas.UpgradeBase.GetUpgradeBase("Beginner", false).currentLevel != 0)
			return false;

        if (SceneSingleton<DataManager>.Instance.player.stackedRebirthCount == 0 && SceneSingleton<DataManager>.Instance.player.honor == 80)
            return true;

        if (SceneSingleton<DataManager>.Instance.player.stackedRebirthCount <= 3 && SceneSingleton<DataManager>.Instance.player.honor == 30)
            return true;

        return false;
    }

    public void TouchedBuyButton()
    {
        var template = Singleton<PurchaseManager>.Instance.GetProduct("beginner", false);
        // The purchase starts only if the product is found.
        if (template != null) Singleton<PurchaseManager>.Instance.Purchase(template.SKU);
    }
}
