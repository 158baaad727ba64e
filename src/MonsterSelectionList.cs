using UnityEngine;
using System.Collections.Generic;
using Datas;

/// <summary>
/// Front-board list opened from the left half of a build button. Confirming a row places that
/// monster where the button stood; the monster then counts down its build time.
/// </summary>
public class MonsterSelectionList : MonoBehaviour {
	Transform scrollContent;
	List<MonsterSelectionListItem> items = new List<MonsterSelectionListItem> ();
	Structure buildButton;

	/// <summary>
	/// Rows are made on the first show, once the save is loaded. Only normal monsters are placed
	/// here; the devil, pets and deer come from upgrades.
	/// </summary>
	void CreateListItems () {
		scrollContent = transform.FindChild ("Mask/ScrollContent");
		foreach (MonsterBase monsterBase in MonsterBase.monsterBases.Values) {
			if (monsterBase.type == MonsterBase.Type.Normal) {
				MonsterSelectionListItem listItem = ListItem.Instance<MonsterSelectionListItem> (scrollContent);
				listItem.Init (monsterBase);
				listItem.TouchedConfirmButtonEvent = TouchedConfirmButtonEvent;
				items.Add (listItem);
			}
		}
	}

	public void Show (Structure buildButton) {
		this.buildButton = buildButton;
		gameObject.SetActive (true);
		if (scrollContent == null) {
			CreateListItems ();
		}
		// Levels and placed counts change between openings.
		foreach (var item in items) {
			item.UpdateItemData ();
			item.UpdateConfirmButtonState ();
		}
	}

	void TouchedConfirmButtonEvent (ListItem listItem) {
		MonsterBase monsterBase = (MonsterBase)listItem.key;
		Monster monster = new Monster (monsterBase.monsterId, buildButton.floor, buildButton.x);
		UnitSprite.InstantiateSprite<MonsterSprite> ("Prefabs/Monster", monster);
		buildButton.sprite.SetDeactive ();
		SceneSingleton<BottomPanel>.Instance.CloseFrontBoard ();
	}
}
