/*
 * Row for placing an owned monster. The confirm button shows the placed count against the build
 * limit and is enabled while the count is below the limit. A build limit of 0 hides the whole row.
 * Init refreshes only the text; the button and the row's visibility change only when
 * UpdateConfirmButtonState is called.
 */
using UnityEngine;

public class MonsterSelectionListItem : ListItem
{
	public void Init(Datas.MonsterBase monsterBase)
	{
		key = monsterBase;
		backHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetMonsterSprite(monsterBase.monsterId);
		buffImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetBuffSprite(monsterBase.buffType.ToString());
		// Here the buff icon's GameObject is toggled by whether a sprite exists, not only the
		// Image component.
		buffImage.gameObject.SetActive((buffImage.sprite != null));
		frontHeadImage.gameObject.SetActive(false);
		SetActiveDetailButton(true);
		UpdateItemData();
	}

	public override void UpdateConfirmButtonState()
	{
		Datas.MonsterBase monsterBase = ((Datas.MonsterBase)key);
		int buildLimitCount = monsterBase.GetBuildLimitCount();
		int monsterCount = SceneSingleton<Datas.DataManager>.Instance.player.GetMonsterCount(monsterBase.monsterId);
		if(buildLimitCount == 0)
		{
			// A build limit of 0 deactivates the row itself, which also runs OnDisable and removes
			// its button triggers.
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);
			// Example: 2 placed with a limit of 3 enables the button labelled 2/3; 3 of 3 disables
			// it and shows the placed-complete label.
			if (monsterCount < buildLimitCount)
			{
				SetConfirmButtonInteractable(true);
				SetSimpleButtonLayout("배치가능\n" + monsterCount + "/" + buildLimitCount);
			}
			else
			{
				SetConfirmButtonInteractable(false);
				SetSimpleButtonLayout("배치완료\n" + monsterCount + "/" + buildLimitCount);
			}
		}

		base.UpdateConfirmButtonState();
	}

	public override void UpdateItemData()
	{
		Datas.MonsterBase monsterBase = (Datas.MonsterBase)key;
		SetRedDescription(monsterBase.name + " LV." + monsterBase.currentLevel, "ATK " + CurrencyConverter.ToExtensionCurrencyString(monsterBase.GetAttack()) +
																				" <color=#888888>|</color>" +
																				" HP " + CurrencyConverter.ToExtensionCurrencyString(monsterBase.GetHpMax()), "");
		base.UpdateItemData();
	}

	public override void TouchedConfirmButton()
	{
		// Only defers to the base, so the placement itself is left to the
		// TouchedConfirmButtonEvent handler.
		base.TouchedConfirmButton();
	}

	public override void TouchedDetailButton()
	{
		Datas.MonsterBase monsterBase = (Datas.MonsterBase)key;
		SceneSingleton<BottomPanel>.Instance.ShowCharacterInfoPanel(new Datas.Monster(monsterBase.monsterId, 0, 0f));
		base.TouchedDetailButton();
	}
}
