using UnityEngine;
using System.Collections.Generic;
using Datas;

/// <summary>
/// Front-board list opened from the right half of a build button. Confirming a row builds that
/// structure where the button stood.
/// </summary>
public class StructureSelectionList : MonoBehaviour {
	Transform scrollContent;
	List<StructureSelectionListItem> items = new List<StructureSelectionListItem> ();
	Structure buildButton;

	/// <summary>
	/// Rows are made on the first show, once the save is loaded. Slots and the gate are not
	/// buildable.
	/// </summary>
	void CreateListItems () {
		scrollContent = transform.FindChild ("Mask/ScrollContent");
		foreach (StructureBase structureBase in StructureBase.structureBases.Values) {
			if (structureBase.type != StructureBase.Type.BuildButton && structureBase.type != StructureBase.Type.TowerGate && structureBase.type != StructureBase.Type.Empty) {
				StructureSelectionListItem listItem = ListItem.Instance<StructureSelectionListItem> (scrollContent);
				listItem.Init (structureBase, buildButton);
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
		// UpdateItemData also refreshes the button, since research and counts change between
		// openings.
		foreach (var item in items) {
			item.UpdateItemData ();
		}
	}

	void TouchedConfirmButtonEvent (ListItem listItem) {
		StructureBase structureBase = (StructureBase)listItem.key;
		StructureSprite.InstantiateSprite (new Structure (structureBase.structureId, buildButton.floor, buildButton.x));
		buildButton.sprite.SetDeactive ();
		SceneSingleton<BottomPanel>.Instance.CloseFrontBoard ();
	}
}
