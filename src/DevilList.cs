/*
 * Builds the devil tab's rows once in Awake under Mask/ScrollContent, in this order: a monster row
 * for the devil, an upgrade row for BuildFloor, then one progress row for each of the four
 * research upgrades. Each upgrade row gets a delegate that redraws its name, level, description
 * and price from the UpgradeBase stored as the row's key. A research row's third text is filled
 * only while IsLevelUpInProgress is true and is empty otherwise. OnEnable asks every row to reload
 * its data and its confirm-button state each time the tab is shown.
 */
using UnityEngine;
using System.Collections.Generic;
using Datas;

/// <summary>
/// Devil tab: the devil's level-up row, the row that stacks a new floor (WorldManager builds it on
/// the "BuildFloor" level event) and the timed research rows that unlock structures.
/// </summary>
public class DevilList : MonoBehaviour {
	Transform scrollContent;
	List<ListItem> items = new List<ListItem> ();

	void Awake () {
		scrollContent = transform.FindChild ("Mask/ScrollContent");

		MonsterListItem devilListItem = ListItem.Instance<MonsterListItem> (scrollContent);
		devilListItem.Init (MonsterBase.GetMonsterBase (MonsterBase.DevilId));
		items.Add (devilListItem);

		UpgradeListItem buildFloorListItem = ListItem.Instance<UpgradeListItem> (scrollContent);
		buildFloorListItem.Init (UpgradeBase.GetUpgradeBase ("BuildFloor"), delegate (ListItem listItem) {
			UpgradeBase data = (UpgradeBase)listItem.key;
			listItem.SetYellowDescription (data.name + " LV." + data.currentLevel, data.GetDescription (-1), data.GetSubDescription (-1));
			listItem.SetPriceButtonLayout ("+1층", data.GetLvUpPrice (-1));
		}, null);
		items.Add (buildFloorListItem);

		foreach (string keyName in new string[] { "ResearchFood", "ResearchToilet", "ResearchRest", "ResearchSpecial" }) {
			ProgressUpgradeListItem researchListItem = ListItem.Instance<ProgressUpgradeListItem> (scrollContent);
			researchListItem.Init (UpgradeBase.GetUpgradeBase (keyName), delegate (ListItem listItem) {
				UpgradeBase data = (UpgradeBase)listItem.key;
				((ProgressUpgradeListItem)listItem).SetProgressDescription (data.name + " LV." + data.currentLevel, data.GetDescription (-1), data.IsLevelUpInProgress () ? "연구중" : string.Empty);
				listItem.SetPriceButtonLayout ("연구", data.GetLvUpPrice (-1));
			}, delegate {
			});
			items.Add (researchListItem);
		}
	}

	/// <summary>
	/// Unity runs OnEnable right after Awake when the object is active. The rows are therefore
	/// filled on the first show as well as on every later one.
	/// </summary>
	void OnEnable () {
		foreach (var item in items) {
			item.UpdateItemData ();
			item.UpdateConfirmButtonState ();
		}
	}
}
