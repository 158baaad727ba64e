/*
 * Buff definitions kept in a static registry keyed by type, with description text and power scaled
 * by the MonsterBuffPower upgrade.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

namespace Datas
{
	[Serializable]
	public class BuffBase : OsData
	{
		public enum Type { None, MegaMorph, Heal, Cognation, Power, Undead, StealMp, StealKey, Food, Toilet, Rest }
		public Type type;
		public string name;
		public string description;
		public float dice;
		public float power;

		public static Dictionary<Type, BuffBase> buffBases = new Dictionary<Type, BuffBase>();
		/// <summary>
		/// Stores a deep copy of each entry; a later entry with the same type replaces the earlier
		/// one.
		/// </summary>
		public static void SetBuffBases(BuffBase[] buffBases)
		{
			foreach(BuffBase buffBase in buffBases)
			{
				BuffBase.buffBases[buffBase.type] = (BuffBase)buffBase.DeepCopy();
			}
		}

		public static BuffBase GetBuffBase(Type buffType)
		{
			// Throws KeyNotFoundException if SetBuffBases never registered this type.
			return buffBases[buffType];
		}

		public string GetBuffName()
		{
			return name;
		}

		public string GetBuffDescription()
		{
			string description = this.description;

			// Example: power 0.2 and an upgrade value of 0.5 give GetPower 0.3, so "[p%]" becomes
			// "30%", "[p]" becomes "0.3" and "[1+p]" becomes "1.3".
			description = description.Replace("[p%]", (Math.Round(GetPower() * 100, 1)).ToString() + "%");
			description = description.Replace("[p]", Math.Round(GetPower(), 2).ToString());
			description = description.Replace("[1+p]", (1 + Math.Round(GetPower(), 2)).ToString());
			return description;
		}

		public float GetPower()
		{
			return this.power * (float)(1 + UpgradeBase.GetUpgradeBase("MonsterBuffPower").GetValue());
		}
	}
}
