/*
 * One upgrade entry in a list. Init binds an UpgradeBase and its callbacks, and the confirm button
 * is enabled by affordability, re-checked whenever any treasure changes. Confirming levels the
 * upgrade by one through a path chosen by currency. Diamond prices are checked on touch with a
 * dialog, and at maximum level the button shows MAX instead of a price.
 */
using UnityEngine;
using System;

public class UpgradeListItem : ListItem
{
	public void Init(Datas.UpgradeBase upgradeBase, Action<ListItem> UpdateItemDataEvent, Action<ListItem> TouchedConfirmButtonEvent)
	{
		key = upgradeBase;
		// Level 0 still shows the level-1 icon.
		backHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetUpgradeSprite(upgradeBase.keyName, upgradeBase.currentLevel == 0 ? 1 : upgradeBase.currentLevel);
		frontHeadImage.gameObject.SetActive(false);
		priceText.color = SceneSingleton<TopPanel>.Instance.GetTreasureColor(upgradeBase.treasureType);

		// Null callbacks keep whatever handlers were already set.
		if(TouchedConfirmButtonEvent != null)
			this.TouchedConfirmButtonEvent = TouchedConfirmButtonEvent;

		if(UpdateItemDataEvent != null)
			this.UpdateItemDataEvent = UpdateItemDataEvent;

		UpdateConfirmButtonState();
		UpdateItemData();
		SetActiveDetailButton(false);
	}
	
	public override void OnEnable ()
	{
		Datas.Player.UpdatedTreasureEvent += UpdatedTreasure;
		base.OnEnable ();
	}
	
	public override void OnDisable ()
	{
		Datas.Player.UpdatedTreasureEvent -= UpdatedTreasure;
		base.OnDisable ();
	}

	public void UpdatedTreasure(Datas.Player.Treasure treasure)
	{
		UpdateConfirmButtonState();
	}
	
	public override void TouchedDetailButton()
	{
		base.TouchedDetailButton();
	}

	#region Confirm

	public void DirectConfirm(bool isFree = false)
	{
		Datas.UpgradeBase upgradeBase = (Datas.UpgradeBase)key;
		// Levels up by one, free when isFree is set, and then lets the base confirm handler run.
		upgradeBase.LevelUp(1, isFree);
		
		base.TouchedConfirmButton();
	}

	public override void TouchedConfirmButton()
	{
		Datas.UpgradeBase upgradeBase = (Datas.UpgradeBase)key;

		// Diamond upgrades ask for confirmation when affordable and otherwise offer to open the
		// store. Money upgrades go to the base handler without leveling here, and every other
		// currency levels up at once.
		if(upgradeBase.treasureType == Datas.Player.Treasure.Diamond)
		{
			double price = upgradeBase.GetLvUpPrice();
			if(price <= SceneSingleton<Datas.DataManager>.Instance.player.diamond)
			{
				OsMsgBox.ShowOkCancel("\"" + upgradeBase.name + "\"" + upgradeBase.name.GetEulReul() + " 구매하시겠습니까?", string.Empty, (bool isOk)=>
				{
					if(isOk) DirectConfirm();
				});
			}
			else
			{
				OsMsgBox.ShowOkCancel("보유한 다이아몬드가 부족합니다.\n상점으로 이동하시겠습니까?", string.Empty, (bool isOk)=>
				{
					if(isOk) SceneSingleton<BottomPanel>.Instance.ShowMenu((int)BottomPanel.MenuIndex.Store);
				});
			}
		}
		else if(upgradeBase.treasureType == Datas.Player.Treasure.Money)
		{
			base.TouchedConfirmButton();
		}
		else
		{
			DirectConfirm();
		}
	}

	public override void UpdateConfirmButtonState()
	{
		Datas.UpgradeBase upgradeBase = (Datas.UpgradeBase)key;

		if(upgradeBase.isMaxLevel())
		{
			SetConfirmButtonInteractable(false);
		}
		else
		{
			double price = upgradeBase.GetLvUpPrice();
			if(upgradeBase.treasureType == Datas.Player.Treasure.Gold)
			{
				SetConfirmButtonInteractable(price <= SceneSingleton<Datas.DataManager>.Instance.player.gold);
			}
			else if(upgradeBase.treasureType == Datas.Player.Treasure.TreasureKey)
			{
				SetConfirmButtonInteractable(price <= SceneSingleton<Datas.DataManager>.Instance.player.treasureKey);
			}
			else if(upgradeBase.treasureType == Datas.Player.Treasure.Diamond)
			{
				// Diamond stays enabled because affordability is checked on touch; Money is always
				// enabled too, and a type not listed leaves the state unchanged.
				SetConfirmButtonInteractable(true);
			}
			else if(upgradeBase.treasureType == Datas.Player.Treasure.Honor)
			{
				SetConfirmButtonInteractable(price <= SceneSingleton<Datas.DataManager>.Instance.player.honor);
			}
			else if(upgradeBase.treasureType == Datas.Player.Treasure.Money)
			{
				SetConfirmButtonInteractable(true);
			}
		}
		base.UpdateConfirmButtonState();
	}

	#endregion




	public override void UpdateItemData()
	{
		base.UpdateItemData();
	}

	public override void SetPriceButtonLayout(string increment, double price, Datas.Player.Treasure treasureType = Datas.Player.Treasure.Gold)
	{
		Datas.UpgradeBase upgradeBase = (Datas.UpgradeBase)key;
		if(upgradeBase.isMaxLevel())
		{
			SetSimpleButtonLayout("MAX");
		}
		else
		{
			// The upgrade's own treasure type replaces the one passed in.
			base.SetPriceButtonLayout(increment, price, upgradeBase.treasureType);
		}
	}
}
