/*
 * Row for hiring or levelling up a monster bound to a MonsterBase. While enabled, it subscribes to
 * static Player events: honor and gold changes recompute the button, and a unit update with the
 * same monsterId refreshes the text. The button is locked behind an honor requirement first, then
 * enabled only when gold covers the level-up price, and its label depends on whether the monster
 * is hired yet. The text shows level-1 previews for an unhired monster, and current stats plus
 * next-level bonuses otherwise.
 */
using UnityEngine;
using Datas;

public class MonsterListItem : ListItem
{
	public void Init(MonsterBase monsterBase)
	{
		key = monsterBase;
		backHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetMonsterSprite(monsterBase.monsterId);
		frontHeadImage.gameObject.SetActive(false);
		buffImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetBuffSprite(monsterBase.buffType.ToString());
		// The Image is enabled only when a buff sprite exists; UpdateItemData separately shows or
		// hides the GameObject by level.
		buffImage.enabled = buffImage.sprite != null;
		UpdateItemData();
		UpdateConfirmButtonState();
	}

	public override void OnEnable()
	{
		// Subscribing here and unsubscribing in OnDisable keeps disabled rows from reacting and
		// keeps handlers from being added twice.
		Player.UpdatedHonorEvent += UpdatedHonorEvent;
		Player.UpdatedTreasureEvent += UpdatedTreasure;
		Player.UpdatedUnitEvent += UpdatedUnitEvent;
		base.OnEnable();
	}

	public override void OnDisable()
	{
		Player.UpdatedHonorEvent -= UpdatedHonorEvent;
		Player.UpdatedTreasureEvent -= UpdatedTreasure;
		Player.UpdatedUnitEvent -= UpdatedUnitEvent;
		base.OnDisable();
	}

	public void UpdatedHonorEvent()
	{
		UpdateConfirmButtonState();
	}

	public void UpdatedTreasure(Player.Treasure treasure)
	{
		// Only gold is spent on level-ups here, so changes to other treasures are ignored. Honor
		// arrives through its own event.
		if (treasure == Player.Treasure.Gold)
			UpdateConfirmButtonState();
	}

	void UpdatedUnitEvent(Unit unit)
	{
		if (unit is Monster)
		{
			MonsterBase monsterBase = (MonsterBase)key;
			if (((Monster)unit).monsterId == monsterBase.monsterId)
			{
				UpdateItemData();
			}
		}
	}

	public override void TouchedDetailButton()
	{
		MonsterBase monsterBase = (MonsterBase)key;
		// Builds a new Monster from this monsterId to pass to the character info panel.
		SceneSingleton<BottomPanel>.Instance.ShowCharacterInfoPanel(new Monster(monsterBase.monsterId, 0, 0f));
		base.TouchedDetailButton();
	}

	public override void TouchedConfirmButton()
	{
		MonsterBase monsterBase = (MonsterBase)key;
		// Levels up before the base call, so the base's data refresh and button update see the new
		// level. The base trigger only reaches this method when the button is interactable.
		monsterBase.LevelUp(1);
		base.TouchedConfirmButton();
	}

	public override void UpdateConfirmButtonState()
	{
		MonsterBase monsterBase = ((MonsterBase)key);
		double price = monsterBase.GetLvUpPrice();

		// The honor check comes first. Example: requirementHonor 50 with honor 30 shows the
		// honor-priced unlock layout and disables the button, even if gold would cover the price.
		if (monsterBase.requirementHonor > SceneSingleton<DataManager>.Instance.player.honor)
		{
			SetPriceButtonLayout("잠금해제", monsterBase.requirementHonor, Player.Treasure.Honor);
			SetConfirmButtonInteractable(false);
		}
		else
		{
			if (price <= SceneSingleton<DataManager>.Instance.player.gold)
			{
				SetConfirmButtonInteractable(true);
			}
			else
			{
				SetConfirmButtonInteractable(false);
			}

			// Level 0 means not yet hired, so the hire label is used; otherwise the button reads
			// "LEVEL UP".
			if (monsterBase.currentLevel == 0)
			{
				SetPriceButtonLayout("고용", price);
			}
			else
			{
				SetPriceButtonLayout("LEVEL UP", price);
			}
		}

		base.UpdateConfirmButtonState();
	}

	public override void UpdateItemData()
	{
		MonsterBase monsterBase = (MonsterBase)key;
		if (monsterBase.type == MonsterBase.Type.Devil)
		{
			// Devil rows layer two sprites, a body and a head, chosen by the current levels of the
			// DevilBody and DevilHead upgrades.
			backHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetDevilSprite(UpgradeBase.GetUpgradeBase("DevilBody").currentLevel, false);
			frontHeadImage.sprite = PrefabSingleton<ResourceManager>.Instance.GetDevilSprite(UpgradeBase.GetUpgradeBase("DevilHead").currentLevel, true);
			frontHeadImage.gameObject.SetActive(true);
		}
		if (monsterBase.currentLevel == 0)
		{
			// An unhired monster shows level-1 stats as a preview, a black head, and no detail
			// button or buff icon.
			SetYellowDescription(monsterBase.name, "ATK " + CurrencyConverter.ToExtensionCurrencyString(monsterBase.GetAttack(1)) +
												   " <color=#888888>|</color>" +
												   " HP " + CurrencyConverter.ToExtensionCurrencyString(monsterBase.GetHpMax(1)) +
												   " <color=#888888>|</color>" +
												   " 배치가능 " + monsterBase.GetBuildLimitCount(1), monsterBase.name + " 몬스터를 배치할 수 있게 됩니다.");
			SetActiveDetailButton(false);
			backHeadImage.color = Color.black;
			buffImage.gameObject.SetActive(false);
		}
		else
		{
			int monsterCount = SceneSingleton<DataManager>.Instance.player.GetMonsterCount(monsterBase.monsterId);
			// Only the Normal type shows the placed count against the build limit and the next MAX
			// bonus; other types omit that segment.
			SetYellowDescription(monsterBase.name + " LV." + monsterBase.currentLevel, "ATK " + CurrencyConverter.ToExtensionCurrencyString(monsterBase.GetAttack()) +
																					   " <color=#888888>|</color>" +
																					   " HP " + CurrencyConverter.ToExtensionCurrencyString(monsterBase.GetHpMax()) +
																					   (monsterBase.type == MonsterBase.Type.Normal ?
																					   " <color=#888888>|</color>" +
																					   " 배치 " + monsterCount + "/" + monsterBase.GetBuildLimitCount() : string.Empty),
				"ATK +" + CurrencyConverter.ToExtensionCurrencyString(monsterBase.GetNextAttackBonus(1)) +
				" <color=#888888>|</color>" +
				" HP +" + CurrencyConverter.ToExtensionCurrencyString(monsterBase.GetNextHpBonus(1)) +
				(monsterBase.type == MonsterBase.Type.Normal ?
				" <color=#888888>|</color>" +
				" MAX +" + monsterBase.GetNextLimitBonus(1) : string.Empty));
			SetActiveDetailButton(true);
			backHeadImage.color = Color.white;
			buffImage.gameObject.SetActive(true);
		}

		base.UpdateItemData();
	}
}
