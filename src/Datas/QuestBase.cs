using JsonFx.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Datas
{
	/// <summary>
	/// Quest table. The value and the level of a quest live in the player's save.
	/// </summary>
	[Serializable]
	public class QuestBase : OsData
	{
		public enum KeyName { Honor, Devil, BuildFloor, HeroDead, Research, HaveFood, HaveToilet, HaveRest, HaveSpecial, TreasureKey, Buy }

		public static Dictionary<string, QuestBase> questBases = new Dictionary<string, QuestBase>();

		public KeyName keyName;
		public string name;
		public string description;
		public Player.Treasure rewardTreasureType;
		// The value to reach at a level is goalSeed × goalGrowth^(level-1); levels start at 1.
		public double goalSeed;
		public double goalGrowth = 1;
		// The reward of claiming a level is rewardSeed × rewardGrowth^(level-1).
		public double rewardSeed;
		public double rewardGrowth = 1;

		[JsonIgnore]
		public int currentLevel
		{
			get { return DataManager.Instance.player.GetQuestLevel(keyName); }
		}

		[JsonIgnore]
		public long currentValue
		{
			get { return DataManager.Instance.player.GetQuestValue(keyName); }
		}

		public static void SetQuestBases(QuestBase[] questBases)
		{
			foreach (var questBase in questBases)
			{
				QuestBase.questBases[questBase.keyName.ToString()] = (QuestBase)questBase.Clone();
			}
		}

		/// <summary>
		/// Returns null for an unknown key.
		/// </summary>
		public static QuestBase GetQuestBase(string keyName)
		{
			QuestBase questBase;
			questBases.TryGetValue(keyName, out questBase);
			return questBase;
		}

		/// <summary>
		/// The value to reach at a level; -1 means the current level. Rounded up to a whole count.
		/// </summary>
		public long GetGoal(int level = -1)
		{
			if (level == -1)
			{
				level = currentLevel;
			}
			return (long)Math.Ceiling(goalSeed * Math.Pow(goalGrowth, level - 1));
		}

		public double GetReward(int level = -1)
		{
			if (level == -1)
			{
				level = currentLevel;
			}
			double reward = rewardSeed * Math.Pow(rewardGrowth, level - 1);
			if (rewardTreasureType == Player.Treasure.Gold)
			{
				return CurrencyConverter.ToExtensionCurrency(reward);
			}
			return Math.Floor(reward);
		}

		public float GetProgress()
		{
			long goal = GetGoal();
			if (goal <= 0)
			{
				return 1f;
			}
			return Mathf.Clamp01((float)((double)currentValue / goal));
		}

		public string GetProgressText(long value)
		{
			return CurrencyConverter.ToCurrency(value) + " / " + CurrencyConverter.ToCurrency(GetGoal());
		}

		public bool isAchieved()
		{
			return GetProgress() >= 1f;
		}

		/// <summary>
		/// Claims the reward of the current level and moves on to the next, whose goal is higher. The
		/// value is kept: it counts from the start (or is the honor, the devil's level and so on).
		/// </summary>
		public void LevelUp(int addLevel)
		{
			for (int i = 0; i < addLevel; i++)
			{
				if (isAchieved() == false)
				{
					break;
				}
				DataManager.Instance.player.AddTreasure(GetReward(), rewardTreasureType);
				DataManager.Instance.player.SetQuestLevel(keyName, currentLevel + 1);
			}
			Player.UpdatedQuestLevelEvent(this);
		}
	}
}
