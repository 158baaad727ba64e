/*
 * Binds a list row to an UpgradeBase, which Init stores in key; Init also sets the icon and the
 * price-text colour from the upgrade's treasure type. Button state compares the level-up price
 * with the player's balance in that same treasure, and reaching max level disables the button and
 * swaps the price layout for a plain "MAX" label. The OnEnable, OnDisable, TouchedDetailButton and
 * UpdateItemData overrides only call ListItem, whose hooks and refresh order drive the rest.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using Datas;

public class ItemListItem : ListItem
{
	public void Init(UpgradeBase upgradeBase, Action<ListItem> UpdateItemDataEvent, Action<ListItem> TouchedConfirmButtonEvent)
	{
		key = upgradeBase;
		backHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetUpgradeSprite(upgradeBase.keyName);
		frontHeadImage.gameObject.SetActive(false);
		priceText.color = SceneSingleton<TopPanel>.Instance.GetTreasureColor(upgradeBase.treasureType);

		// A null argument leaves the base's empty delegate in place, so ListItem can still invoke
		// the hook without a null check.
		if (TouchedConfirmButtonEvent != null)
			this.TouchedConfirmButtonEvent = TouchedConfirmButtonEvent;
		if (UpdateItemDataEvent != null)
			this.UpdateItemDataEvent = UpdateItemDataEvent;

		// The base call at the end fires UpdateConfirmButtonStateEvent, so the caller's hook sees
		// the interactability computed here before the data refresh runs.
		UpdateConfirmButtonState();
		UpdateItemData();
		// Hides both the detail button and its magnifier icon, so upgrade rows offer no detail
		// view.
		SetActiveDetailButton(false);
	}

	public override void OnEnable()
	{
		base.OnEnable();
	}

	public override void OnDisable()
	{
		base.OnDisable();
	}
	public override void TouchedDetailButton()
	{
		base.TouchedDetailButton();
	}

	/// <summary>
	/// The affordability check runs before LevelUp, so it sets interactability against the old
	/// price, and only an affordable level is bought and paid. The base call afterwards then
	/// refreshes the data and the button state for the new level.
	/// </summary>
	public override void TouchedConfirmButton()
	{
		UpgradeBase upgradeBase = (UpgradeBase)key;
		double price = upgradeBase.GetLvUpPrice();
		if (upgradeBase.treasureType == Player.Treasure.Gold)
		{
			SetConfirmButtonInteractable(price <= SceneSingleton<DataManager>.Instance.player.gold);
		}
		else if (upgradeBase.treasureType == Player.Treasure.TreasureKey)
		{
			SetConfirmButtonInteractable(price <= SceneSingleton<DataManager>.Instance.player.treasureKey);
		}
		else if (upgradeBase.treasureType == Player.Treasure.Diamond)
		{
			SetConfirmButtonInteractable(price <= SceneSingleton<DataManager>.Instance.player.diamond);
		}
		else if (upgradeBase.treasureType == Player.Treasure.Honor)
		{
			SetConfirmButtonInteractable(price <= SceneSingleton<DataManager>.Instance.player.honor);
		}

		if (confirmButton.interactable)
			upgradeBase.LevelUp(1, false);
		base.TouchedConfirmButton();
	}

	public override void UpdateConfirmButtonState()
	{
		UpgradeBase upgradeBase = (UpgradeBase)key;
		// Max level wins over any balance, and SetConfirmButtonInteractable(false) also shows
		// overButton on top of the confirm button.
		if (upgradeBase.isMaxLevel())
		{
			SetConfirmButtonInteractable(false);
		}
		else
		{
			double price = upgradeBase.GetLvUpPrice();
			// Only these four treasure types are checked; any other type leaves interactability as
			// it was. Example: price 120 with 100 gold gives false, so the button is disabled and
			// overButton is shown.
			if (upgradeBase.treasureType == Player.Treasure.Gold)
			{
				SetConfirmButtonInteractable(price <= SceneSingleton<DataManager>.Instance.player.gold);
			}
			else if (upgradeBase.treasureType == Player.Treasure.TreasureKey)
			{
				SetConfirmButtonInteractable(price <= SceneSingleton<DataManager>.Instance.player.treasureKey);
			}
			else if (upgradeBase.treasureType == Player.Treasure.Diamond)
			{
				SetConfirmButtonInteractable(price <= SceneSingleton<DataManager>.Instance.player.diamond);
			}
			else if (upgradeBase.treasureType == Player.Treasure.Honor)
			{
				SetConfirmButtonInteractable(price <= SceneSingleton<DataManager>.Instance.player.honor);
			}
		}

		base.UpdateConfirmButtonState();
	}

	public override void UpdateItemData()
	{
		base.UpdateItemData();
	}

	public override void SetPriceButtonLayout(string increment, double price, Player.Treasure treasureType = Player.Treasure.Gold)
	{
		UpgradeBase upgradeBase = (UpgradeBase)key;
		// At max level, SetSimpleButtonLayout hides the money icon, increment and price, and shows
		// only the "MAX" text.
		if (upgradeBase.isMaxLevel())
		{
			SetSimpleButtonLayout("MAX");
		}
		else
		{
			// Passes the upgrade's own treasure type rather than the treasureType argument, so the
			// icon and number format always match the currency the upgrade costs.
			base.SetPriceButtonLayout(increment, price, upgradeBase.treasureType);
		}
	}
}
