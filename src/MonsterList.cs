using UnityEngine;
using System.Collections.Generic;
using Datas;

/// <summary>
/// Monster tab: a hire / level-up row for each normal monster. Rows refresh themselves on honor,
/// gold and unit events while shown.
/// </summary>
public class MonsterList : MonoBehaviour {
	Transform scrollContent;
	List<MonsterListItem> items = new List<MonsterListItem> ();

	void Awake () {
		scrollContent = transform.FindChild ("Mask/ScrollContent");
		foreach (MonsterBase monsterBase in MonsterBase.monsterBases.Values) {
			if (monsterBase.type == MonsterBase.Type.Normal) {
				MonsterListItem listItem = ListItem.Instance<MonsterListItem> (scrollContent);
				listItem.Init (monsterBase);
				items.Add (listItem);
			}
		}
	}

	void OnEnable () {
		foreach (var item in items) {
			item.UpdateItemData ();
			item.UpdateConfirmButtonState ();
		}
	}
}
