using JsonFx.Json;
using System;
using System.Collections.Generic;

namespace Datas
{
	[Serializable]
	public class Structure : Unit
	{
		public string structureId;
		public StructureBase.Type type;

		// One slot per seat of the sprite, and the queue of creatures waiting to use it.
		[JsonIgnore]
		[NonSerialized]
		public List<Creature> reservedSeats = new List<Creature>();
		[JsonIgnore]
		[NonSerialized]
		public LinkedList<Creature> followers = new LinkedList<Creature>();

		[JsonIgnore]
		public float increasePerSecond;
		[JsonIgnore]
		public double usagePrice;
		[JsonIgnore]
		public double honorExp;

		public double totalIncome;
		public long totalUse;

		[JsonIgnore]
		public StructureSprite structureSprite
		{
			get { return (StructureSprite)this.sprite; }
		}

		public Structure()
		{
		}

		/// <summary>
		/// A structure without a table row of its own, such as a build button or the tower gate. Its
		/// id is its type, which also names its prefab.
		/// </summary>
		public Structure(StructureBase.Type type, int floor, float x)
			: this(type.ToString(), floor, x)
		{
			this.type = type;
		}

		public Structure(string structureId, int floor, float x)
		{
			this.structureId = structureId;
			this.floor = floor;
			this.x = x;
			direction = 1;
			UpdateFromBase();
			remainBuildDelay = buildDelay;
		}

		public override void PerformLoad()
		{
			UpdateFromBase();
		}

		/// <summary>
		/// Copies the table values with the treasure-box upgrades applied: StructureGoldUp (and
		/// GateGoldUp for the gate) raises the fee, StructureHonorUp the honor exp and DesireFillSpeed
		/// the fill rate, each by one plus its value.
		/// </summary>
		public void UpdateFromBase()
		{
			StructureBase structureBase = StructureBase.GetStructureBase(structureId);
			if (structureBase == null)
			{
				return;
			}

			type = structureBase.type;
			name = structureBase.name;
			description = structureBase.description;
			buildDelay = structureBase.buildDelay;
			usagePrice = structureBase.GetUsagePrice();
			honorExp = structureBase.honorExp * (1 + UpgradeBase.GetUpgradeBase("StructureHonorUp").GetValue());
			increasePerSecond = structureBase.increasePerSecond * (1f + (float)UpgradeBase.GetUpgradeBase("DesireFillSpeed").GetValue());
		}

		/// <summary>
		/// Whether a passing hero queues here, given its need for what this structure fills (5 is
		/// full, 0 empty).
		/// </summary>
		public bool GetUseDice(float desire)
		{
			StructureBase structureBase = StructureBase.GetStructureBase(structureId);
			if (structureBase == null)
			{
				return false;
			}
			return UnityEngine.Random.value < structureBase.useDice * (5f - desire) / 5f;
		}

		/// <summary>
		/// Records one use. The gold itself is credited by the caller.
		/// </summary>
		public void Pay(double price)
		{
			totalIncome += price;
			totalUse++;
		}
	}
}
