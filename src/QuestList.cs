/*
 * Builds one row per listed quest in Awake and keeps them in a dictionary keyed by quest name, so
 * each value update reaches the right row. Enabling refreshes every row before subscribing to
 * quest value changes, and disabling unsubscribes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Datas;

public class QuestList : MonoBehaviour {	
	Transform scrollContent;
	QuestListItem questListItem;
	Dictionary<QuestBase.KeyName, QuestListItem> items = new Dictionary<QuestBase.KeyName, QuestListItem> ();
	void Awake () {
		scrollContent = transform.FindChild ("Mask/ScrollContent");
		CreateQuestListItem (QuestBase.KeyName.Honor);
		CreateQuestListItem (QuestBase.KeyName.Devil);
		CreateQuestListItem (QuestBase.KeyName.BuildFloor);
		CreateQuestListItem (QuestBase.KeyName.HeroDead);
		CreateQuestListItem (QuestBase.KeyName.Research);
		CreateQuestListItem (QuestBase.KeyName.HaveFood);
		CreateQuestListItem (QuestBase.KeyName.HaveToilet);
		CreateQuestListItem (QuestBase.KeyName.HaveRest);
		CreateQuestListItem (QuestBase.KeyName.HaveSpecial);
		CreateQuestListItem (QuestBase.KeyName.TreasureKey);
		CreateQuestListItem (QuestBase.KeyName.Buy);
	}

	QuestListItem CreateQuestListItem(QuestBase.KeyName questKey) {
		QuestListItem listItem = ListItem.Instance<QuestListItem> (scrollContent);
		listItem.Init (QuestBase.GetQuestBase (questKey.ToString ()));
		// Because this assigns through the indexer, a repeated key would replace the earlier entry
		// while its row stayed in the scroll content.
		items [questKey] = listItem;
		return listItem;
	}
		
	void OnEnable () {
		
		foreach ( var item in items.Values) {
			// Catches up on any changes made while the list was disabled and unsubscribed.
			item.UpdateValue ();
		}

		Player.UpdatedQuestValueEvent += UpdatedQuestValueEvent;
	}

	void OnDisable () {
		Player.UpdatedQuestValueEvent -= UpdatedQuestValueEvent;
	}

	void UpdatedQuestValueEvent (QuestBase.KeyName key, long value) {
		// Quest keys that have no row are ignored.
		if (items.ContainsKey (key)) {
			items [key].UpdateValue ();
		}
	}
}
