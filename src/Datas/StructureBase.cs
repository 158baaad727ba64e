using JsonFx.Json;
using System;
using System.Collections.Generic;

namespace Datas
{
	/// <summary>
	/// Structure table. How many of a structure may stand follows the level of the research of its
	/// type ("Research" + type).
	/// </summary>
	[Serializable]
	public class StructureBase : OsData
	{
		public enum Type { None, Toilet, Food, Rest, Special, TowerGate, BuildButton, Empty }
		public enum SpecialId { Fountain, ToiletTrap, PoisonFood, MiniHero, CopyHero, PetTree }

		public static Dictionary<string, StructureBase> structureBases = new Dictionary<string, StructureBase>();

		public string structureId;
		public Type type;
		public string name;
		public string description;
		// Gold a hero pays per use before upgrades; 0 means the structure takes no fee.
		public double usagePrice;
		// Honor exp per use before upgrades.
		public double honorExp;
		// Desire a seated hero gains per second before upgrades.
		public float increasePerSecond;
		public float buildDelay;
		// The research level that allows the first one, and the research levels per further one.
		public int firstBuildLevel;
		public int buildLimitStep;
		// Chance that a passing hero whose need is empty queues; a full need gives no chance.
		public float useDice;

		[JsonIgnore]
		public UpgradeBase researchUpgradeBase
		{
			get { return UpgradeBase.GetUpgradeBase("Research" + type); }
		}

		public static void SetStructureBases(StructureBase[] structureBases)
		{
			foreach (var structureBase in structureBases)
			{
				StructureBase.structureBases[structureBase.structureId] = (StructureBase)structureBase.Clone();
			}
		}

		/// <summary>
		/// Returns null for an unknown id.
		/// </summary>
		public static StructureBase GetStructureBase(string structureId)
		{
			StructureBase structureBase;
			if (structureId != null && structureBases.TryGetValue(structureId, out structureBase))
			{
				return structureBase;
			}
			return null;
		}

		/// <summary>
		/// 0 below firstBuildLevel, then one more every buildLimitStep research levels: first 2 and
		/// step 3 give 1 at level 2, 2 at level 5, 3 at level 8. A type without research counts as
		/// research level 0.
		/// </summary>
		public int GetBuildLimitCount(int researchLevel = -1)
		{
			if (researchLevel == -1)
			{
				UpgradeBase research = researchUpgradeBase;
				researchLevel = research != null ? research.currentLevel : 0;
			}
			if (researchLevel < firstBuildLevel)
			{
				return 0;
			}
			if (buildLimitStep <= 0)
			{
				return 1;
			}
			return 1 + (researchLevel - firstBuildLevel) / buildLimitStep;
		}

		public int GetFirstBuildLevel()
		{
			return firstBuildLevel;
		}

		/// <summary>
		/// The fee per use with StructureGoldUp applied (and GateGoldUp for the gate), e.g. 100 with
		/// a value of 0.5 gives 150.
		/// </summary>
		public double GetUsagePrice()
		{
			double price = usagePrice * (1 + UpgradeBase.GetUpgradeBase("StructureGoldUp").GetValue());
			if (type == Type.TowerGate)
			{
				price *= 1 + UpgradeBase.GetUpgradeBase("GateGoldUp").GetValue();
			}
			return CurrencyConverter.ToExtensionCurrency(price);
		}
	}
}
