using JsonFx.Json;
using System;
using System.Collections.Generic;

namespace Datas
{
	/// <summary>
	/// Upgrade table: items, store products, treasure-box upgrades and timed research. Levels live in
	/// the player's save, not in this object.
	/// </summary>
	[Serializable]
	public class UpgradeBase : OsData
	{
		public enum MenuType { Item, Store, TreasureBox }
		public enum Type { None, Progress, PictureFrame, DevilBody }

		public static Dictionary<string, UpgradeBase> upgradeBases = new Dictionary<string, UpgradeBase>();

		// The fraction a level-up starts with, which marks it as running.
		static readonly double LevelUpStartProgress = 0.000001;

		public string keyName;
		public string name;
		// "[v]", "[v%]", "[c]" and "[c%]" are filled with the value and the custom value of a level.
		public string description;
		// Also takes "[n]", the number given to GetSubDescription (a level, or the rebirth key count).
		public string subDescription;
		public MenuType menuType;
		public Type type;
		public Player.Treasure treasureType;
		public int maxLevel;
		// Each curve is seed × level^power × growth^level, so power 1 and growth 1 is linear,
		// power 0 and growth 1 a constant, and power 0 with growth g grows by g per level.
		public double valueSeed;
		public double valuePower;
		public double valueGrowth = 1;
		public double customValueSeed;
		public double customValuePower;
		public double customValueGrowth = 1;
		// The price of reaching a level, in treasureType.
		public double priceSeed;
		public double pricePower;
		public double priceGrowth = 1;

		/// <summary>
		/// The whole level: the fraction of a running level-up is dropped.
		/// </summary>
		[JsonIgnore]
		public int currentLevel
		{
			get { return (int)currentFloatLevel; }
		}

		/// <summary>
		/// The level with the progress of a running level-up as its fraction: 3.25 is level 3 with a
		/// quarter of the way to level 4 done.
		/// </summary>
		[JsonIgnore]
		public double currentFloatLevel
		{
			get
			{
				double level;
				DataManager.Instance.player.upgradeLevels.TryGetValue(keyName, out level);
				return level;
			}
			private set
			{
				DataManager.Instance.player.upgradeLevels[keyName] = value;
			}
		}

		public static void SetUpgradeBases(UpgradeBase[] upgradeBases)
		{
			foreach (var upgradeBase in upgradeBases)
			{
				UpgradeBase.upgradeBases[upgradeBase.keyName] = (UpgradeBase)upgradeBase.Clone();
			}
		}

		/// <summary>
		/// Returns null for an unknown key. ignoreCase lets a store SKU suffix ("beginner") find its
		/// upgrade ("Beginner").
		/// </summary>
		public static UpgradeBase GetUpgradeBase(string keyName, bool ignoreCase = false)
		{
			UpgradeBase upgradeBase;
			if (upgradeBases.TryGetValue(keyName, out upgradeBase))
			{
				return upgradeBase;
			}
			if (ignoreCase)
			{
				foreach (var item in upgradeBases)
				{
					if (string.Equals(item.Key, keyName, StringComparison.OrdinalIgnoreCase))
					{
						return item.Value;
					}
				}
			}
			return null;
		}

		static double GetCurve(double seed, double power, double growth, int level)
		{
			return seed * Math.Pow(level, power) * Math.Pow(growth, level);
		}

		/// <summary>
		/// The effect of a level; -1 means the current level.
		/// </summary>
		public double GetValue(int level = -1)
		{
			if (level == -1)
			{
				level = currentLevel;
			}
			return GetCurve(valueSeed, valuePower, valueGrowth, level);
		}

		public double GetCustomValue(int level = -1)
		{
			if (level == -1)
			{
				level = currentLevel;
			}
			return GetCurve(customValueSeed, customValuePower, customValueGrowth, level);
		}

		/// <summary>
		/// The price of reaching a level; -1 means the next level. Gold prices are rounded like
		/// every other gold amount.
		/// </summary>
		public double GetLvUpPrice(int level = -1)
		{
			if (level == -1)
			{
				level = currentLevel + 1;
			}
			double price = GetCurve(priceSeed, pricePower, priceGrowth, level);
			if (treasureType == Player.Treasure.Gold)
			{
				price = CurrencyConverter.ToExtensionCurrency(price);
			}
			return price;
		}

		public double GetNextValueBonus(int levelCount)
		{
			return Math.Round(GetValue(currentLevel + levelCount) - GetValue(), 4);
		}

		public double GetNextCustomValueBonusPercent(int levelCount)
		{
			return Math.Round((GetCustomValue(currentLevel + levelCount) - GetCustomValue()) * 100, 1);
		}

		static string FormatNumber(double number)
		{
			if (Math.Abs(number) >= 1000)
			{
				return CurrencyConverter.ToExtensionCurrencyString(number);
			}
			return Math.Round(number, 2).ToString();
		}

		string FillValues(string text, int level)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}
			text = text.Replace("[v%]", Math.Round(GetValue(level) * 100, 1) + "%");
			text = text.Replace("[v]", FormatNumber(GetValue(level)));
			text = text.Replace("[c%]", Math.Round(GetCustomValue(level) * 100, 1) + "%");
			text = text.Replace("[c]", FormatNumber(GetCustomValue(level)));
			return text;
		}

		public string GetDescription(int level = -1)
		{
			if (level == -1)
			{
				level = currentLevel;
			}
			return FillValues(description, level);
		}

		/// <summary>
		/// number is a level (-1: the current one), or, on the rebirth row, the key count a rebirth
		/// gives; "[n]" shows it as given.
		/// </summary>
		public string GetSubDescription(double number = -1)
		{
			if (number == -1)
			{
				number = currentLevel;
			}
			return FillValues(subDescription, (int)number).Replace("[n]", FormatNumber(number));
		}

		public bool isMaxLevel()
		{
			return currentLevel >= maxLevel;
		}

		/// <summary>
		/// Raises the level by addLevel, at most to maxLevel, paying the price of each level in
		/// treasureType unless free (Money and Honor prices are never taken). A running level-up keeps
		/// its progress. The level event always fires: WorldManager delivers a level's effects through
		/// it, in-app purchases included. callEvent says whether this level-up also counts for the
		/// quests (a floor built); a purchase does not.
		/// </summary>
		public void LevelUp(int addLevel = 1, bool isFree = true, bool callEvent = true)
		{
			addLevel = Math.Min(addLevel, maxLevel - currentLevel);
			if (addLevel <= 0)
			{
				return;
			}

			if (isFree == false)
			{
				for (int i = 1; i <= addLevel; i++)
				{
					Pay(GetLvUpPrice(currentLevel + i));
				}
			}

			currentFloatLevel += addLevel;

			if (callEvent && keyName == "BuildFloor")
			{
				DataManager.Instance.player.AddQuestValue(QuestBase.KeyName.BuildFloor, addLevel);
			}

			Player.UpdatedUpgardeLevelEvent(keyName, currentLevel);
		}

		void Pay(double price)
		{
			if (treasureType == Player.Treasure.Gold || treasureType == Player.Treasure.TreasureKey || treasureType == Player.Treasure.Diamond)
			{
				DataManager.Instance.player.AddTreasure(-price, treasureType);
			}
		}

		/// <summary>
		/// Pays for the next level and starts its timer; AddLevelUpProgress then fills it.
		/// </summary>
		public void StartLevelUpProgress()
		{
			if (isMaxLevel() || IsLevelUpInProgress())
			{
				return;
			}
			Pay(GetLvUpPrice(-1));
			currentFloatLevel = currentLevel + LevelUpStartProgress;
		}

		/// <summary>
		/// Adds seconds to a running level-up; it takes GetCustomValue(-1) seconds in all. On
		/// completion the level rises by one, and a finished research counts for the quests.
		/// </summary>
		public void AddLevelUpProgress(double seconds)
		{
			if (IsLevelUpInProgress() == false)
			{
				return;
			}

			int level = currentLevel;
			if (isMaxLevel())
			{
				currentFloatLevel = level;
				return;
			}
			double duration = GetCustomValue(-1);
			double progress = currentFloatLevel - level + (duration > 0 ? seconds / duration : 1);
			if (progress < 1 && level + progress < level + 1)
			{
				currentFloatLevel = level + progress;
				return;
			}

			currentFloatLevel = level + 1;
			if (keyName.StartsWith("Research"))
			{
				DataManager.Instance.player.AddQuestValue(QuestBase.KeyName.Research, 1);
			}
			Player.UpdatedUpgardeLevelEvent(keyName, currentLevel);
		}

		public bool IsLevelUpInProgress()
		{
			double level = currentFloatLevel;
			return level != Math.Floor(level);
		}
	}
}
