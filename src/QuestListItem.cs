/*
 * Shows one quest as a list row. The bar and value text follow the quest's progress, and the
 * confirm button unlocks once progress reaches 1. Pressing the button levels the quest up by one
 * and redraws its title and reward.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class QuestListItem : ListItem {
	public void Init (QuestBase questBase) {
		this.key = questBase;
		backHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetQuestSprite (questBase.keyName);
		frontHeadImage.gameObject.SetActive (false);
		UpdateConfirmButtonState ();
		UpdateItemData ();
		UpdateChangedLevelText ();
		progressBarImage.gameObject.SetActive (true);
		// Quest rows show only the right-hand progress text.
		progressLeftText.gameObject.SetActive (false);
		SetActiveDetailButton (false);
	}

	public override void OnEnable () {
		base.OnEnable ();
	}

	public override void OnDisable () {
		base.OnDisable ();
	}

	public override void TouchedConfirmButton () {
		QuestBase quest = (QuestBase)key;
		quest.LevelUp (1);
		UpdateChangedLevelText ();

		base.TouchedConfirmButton ();
	}
												
	void UpdateChangedLevelText () {
		QuestBase quest = (QuestBase)key; 
		SetYellowDescription (quest.name + " LV." + quest.currentLevel, quest.description, " ");
		// The button shows the reward amount for the current level, in the quest's reward treasure
		// type.
		SetPriceButtonLayout ("보상", quest.GetReward(-1), quest.rewardTreasureType);
	}

	public override void UpdateConfirmButtonState () {
		QuestBase quest = (QuestBase)key;
		SetConfirmButtonInteractable (quest.GetProgress () >= 1.0f);
		base.UpdateConfirmButtonState ();
	}

	public override void UpdateItemData () {
		QuestBase quest = (QuestBase)key;
		progressBarFilledImage.fillAmount = quest.GetProgress ();
		progressRightText.text = quest.GetProgressText (quest.currentValue);
		base.UpdateItemData ();
	}

	public void UpdateValue() {
		// Refreshes the data first and then the button state; both read the quest's current
		// progress.
		UpdateItemData ();
		UpdateConfirmButtonState ();
	}
}
