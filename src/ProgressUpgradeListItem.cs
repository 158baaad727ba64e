/*
 * Shows an upgrade whose level rises over time as a list row with a progress bar and a countdown.
 * Init stores the upgrade as the row key along with the owner's two callbacks, then refreshes the
 * button and data. While the row is enabled, static Player events keep the confirm button in step
 * with currency and level changes, and FixedUpdate redraws the bar and the remaining time every
 * physics step.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;
using CodeStage.AntiCheat.ObscuredTypes;

public class ProgressUpgradeListItem : ListItem {

	public void Init (UpgradeBase upgradeBase, System.Action<ListItem> UpdateItemDataEvent, System.Action<ListItem> TouchedConfirmButtonEvent) {
		this.key = upgradeBase;
		backHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetUpgradeSprite (upgradeBase.keyName);
		frontHeadImage.gameObject.SetActive (false);
		this.TouchedConfirmButtonEvent = TouchedConfirmButtonEvent;
		this.UpdateItemDataEvent = UpdateItemDataEvent; 
		UpdateConfirmButtonState ();
		UpdateItemData ();
		progressBarImage.gameObject.SetActive (true);
		SetActiveDetailButton (false);
	}

	public override void OnEnable () {
		// These handlers are added only while the row is enabled and removed in OnDisable, so the
		// static events never call a disabled or destroyed row.
		Player.UpdatedTreasureEvent += UpdatedTreasure;
		Player.UpdatedUpgardeLevelEvent += UpdatedUpgardeLevel;
		base.OnEnable ();
	}

	public override void OnDisable () {
		Player.UpdatedTreasureEvent -= UpdatedTreasure;
		Player.UpdatedUpgardeLevelEvent -= UpdatedUpgardeLevel;
		base.OnDisable ();
	}
		
	void UpdatedUpgardeLevel(string updatedKey, double level) {
		UpgradeBase upgradeBase = (UpgradeBase)key;
		if (gameObject.activeSelf && upgradeBase.keyName == updatedKey) {
			UpdateConfirmButtonState ();	
		}
	}

	public void UpdatedTreasure(Player.Treasure treasureType) {
		UpdateConfirmButtonState ();
	}

	public override void TouchedDetailButton () {
		

		base.TouchedDetailButton ();
	}

	public override void TouchedConfirmButton () {
		UpgradeBase upgradeBase = (UpgradeBase)key;
		upgradeBase.StartLevelUpProgress ();
		base.TouchedConfirmButton ();
	}

	public override void UpdateConfirmButtonState () {
		UpgradeBase upgradeBase = (UpgradeBase)key;
		// A maxed upgrade, or one already in progress, cannot start another level-up.
		if(upgradeBase.isMaxLevel() || upgradeBase.IsLevelUpInProgress()) {
			SetConfirmButtonInteractable (false);
		}
		else {
			double price = upgradeBase.GetLvUpPrice (-1);
			if (upgradeBase.treasureType == Player.Treasure.Gold) {
				SetConfirmButtonInteractable (price <= DataManager.Instance.player.gold);
			}
			else if (upgradeBase.treasureType == Player.Treasure.TreasureKey) {
				SetConfirmButtonInteractable (price <= DataManager.Instance.player.treasureKey);
			}
			else if (upgradeBase.treasureType == Player.Treasure.Diamond) {
				SetConfirmButtonInteractable (price <= DataManager.Instance.player.diamond);
			}
			else if (upgradeBase.treasureType == Player.Treasure.Money) {
				SetConfirmButtonInteractable (true);
			}
		}

		base.UpdateConfirmButtonState ();
		UpdateItemData ();
	}

	public override void SetPriceButtonLayout (string increment, double price, Player.Treasure treasureType = Player.Treasure.Gold) {
		UpgradeBase upgradeBase = (UpgradeBase)key;
		if (upgradeBase.isMaxLevel ()) {
			SetSimpleButtonLayout ("MAX");
		}
		else {
			// The passed treasure type is ignored in favour of the upgrade's own.
			base.SetPriceButtonLayout (increment, price, upgradeBase.treasureType);
		}
	}


	public void SetProgressDescription (string title, string description, string subDescription) {
		SetYellowDescription (title, description, " ");
		progressLeftText.text = subDescription;
	}

	public override void UpdateItemData () {
		base.UpdateItemData ();
	}

	void FixedUpdate () {
		UpgradeBase upgradeBase = (UpgradeBase)key;
		double floatLevel = upgradeBase.currentFloatLevel;
		// The fractional part of the float level is the progress toward the next level; a level of
		// 3.25 fills a quarter of the bar.
		progressBarFilledImage.fillAmount = (float)(floatLevel - (long)floatLevel);
		double duration = upgradeBase.GetCustomValue (-1);
		if (upgradeBase.keyName == "ResearchFood" || upgradeBase.keyName == "ResearchToilet" || upgradeBase.keyName == "ResearchRest" || upgradeBase.keyName == "ResearchSpecial") {
			double researchSpeedUpValue = UpgradeBase.GetUpgradeBase ("ResearchSpeedUp").GetValue (-1);
			// Research upgrades run faster: a speed-up value of 0.5 turns a 90 second duration
			// into 60.
			duration /= (1d + researchSpeedUpValue);
		}

		// Uses the fill set just above, so the remaining seconds are the unfinished share of the
		// duration, rounded up. For example, 60 seconds at a 0.25 fill gives 45, shown as
		// 00:00:45.
		System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(Mathf.Ceil((float)duration * (1f - progressBarFilledImage.fillAmount)));
		progressRightText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
	}
}
