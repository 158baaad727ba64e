/*
 * Models a monster creature whose stats are copied from the MonsterBase entry looked up by
 * monsterId. UpdateFromBase does that copy at construction and on load. It runs again when the
 * static Player events report a change to this monster's level or to a relevant upgrade. Every
 * constructor subscribes to those events, and Release removes the subscriptions. Active buffs are
 * kept as a list of types: they raise attack and lower the damage computed by GetDamage, and
 * ThrowBuffDice rolls against a buff's chance.
 */
namespace Datas
{
	using System;
	using System.Collections.Generic;
	using JsonFx.Json;
	using CodeStage.AntiCheat.ObscuredTypes;

	[Serializable]
	public class Monster : Creature
	{
		public string monsterId;
		public MonsterBase.Type type;
		[JsonIgnore] public BuffBase.Type buffType;
		[JsonIgnore] public float deadDelay;
		public float remainDeadDelay;
		public double stealTreasureKey;

		/// <summary>
		/// Holds no duplicates (AddBuff checks first), so each active buff scales attack or damage
		/// only once.
		/// </summary>
		[JsonIgnore] public List<BuffBase.Type> activedBuffs = new List<BuffBase.Type>();

		public Monster()
		{
			Player.UpdatedMonsterLevelEvent += UpdatedMonsterLevel;
			Player.UpdatedUpgardeLevelEvent += UpdatedUpgardeLevelEvent;
		}

		public Monster(string monsterId, int floor, float x, bool needBuild = true)
			: this()
		{
			this.monsterId = monsterId;

			// Must run before hp and mp are set, since it fills hpMax from the base entry.
			UpdateFromBase();

			hp = hpMax;
			mp = mpMax;

			this.floor = floor;
			direction = -1;
			moveMaxSpeed = 0;

			// buildDelay holds the base deadDelay before the PictureFrame scaling is applied.
			if (needBuild == true)
				remainBuildDelay = this.buildDelay;

			status = Status.Idle;

			this.x = x;
		}

		~Monster()
		{
			Release();
		}

		/// <summary>
		/// Unsubscribes from the static Player events when the monster is taken out of the tower,
		/// so they no longer keep it.
		/// </summary>
		public void Release()
		{
			Player.UpdatedMonsterLevelEvent -= UpdatedMonsterLevel;
			Player.UpdatedUpgardeLevelEvent -= UpdatedUpgardeLevelEvent;
		}

		private void UpdatedMonsterLevel(string monsterId, long value)
		{
			if (monsterId == this.monsterId)
			{
				UpdateFromBase();
			}
		}

		private void UpdatedUpgardeLevelEvent(string key, double level)
		{
			// PictureFrame changes affect every monster; DevilBody changes affect only Devil-type
			// monsters.
			if (key == UpgradeBase.Type.PictureFrame.ToString() || (key == UpgradeBase.Type.DevilBody.ToString() && type == Datas.MonsterBase.Type.Devil))
			{
				UpdateFromBase();
			}
		}

		public override void PerformLoad()
		{
			// Refreshes the base-derived stats before the base class load runs.
			UpdateFromBase();

			base.PerformLoad();
		}

		public void UpdateFromBase()
		{
			MonsterBase monsterBase = MonsterBase.GetMonsterBase(this.monsterId);

			if (monsterBase != null)
			{
				type = monsterBase.type;
				buffType = monsterBase.buffType;
				level = monsterBase.currentLevel;
				name = monsterBase.name;
				description = monsterBase.description;
				hpMax = monsterBase.GetHpMax();
				attack = monsterBase.GetAttack();

				deadDelay = monsterBase.deadDelay;
				// Copied before scaling, so buildDelay stays unscaled.
				buildDelay = deadDelay;
				// Shortens the delay by 1/(1+upgrade value): with a value of 0.5, a base delay of
				// 3 becomes 2.
				deadDelay *= 1f / (1f + (float)UpgradeBase.GetUpgradeBase("PictureFrame", false).GetValue());
			}
		}

		public override double GetAttack()
		{
			var attack = base.GetAttack();

			// Each active buff multiplies by (1+power): MegaMorph and Cognation at 0.5 each give
			// 1.5 × 1.5 = 2.25 times the base attack.
			if (IsBuff(BuffBase.Type.MegaMorph))
				attack *= 1f + BuffBase.GetBuffBase(BuffBase.Type.MegaMorph).GetPower();

			if (IsBuff(BuffBase.Type.Cognation))
				attack *= 1f + BuffBase.GetBuffBase(BuffBase.Type.Cognation).GetPower();

			return attack;
		}

		public override double GetDamage(double attack)
		{
			var damage = base.GetDamage(attack);

			// Divides by the same factors GetAttack multiplies by, so with both buffs at 0.5 the
			// damage is 1/2.25 of the base value.
			if (IsBuff(BuffBase.Type.MegaMorph))
				damage /= 1f + BuffBase.GetBuffBase(BuffBase.Type.MegaMorph).GetPower();

			if (IsBuff(BuffBase.Type.Cognation))
				damage /= 1f + BuffBase.GetBuffBase(BuffBase.Type.Cognation).GetPower();

			return damage;
		}

		public bool IsBuff(BuffBase.Type buffType)
		{
			return activedBuffs.Contains(buffType);
		}

		public void AddBuff(BuffBase.Type buffType)
		{
			if (IsBuff(buffType) == false)
				activedBuffs.Add(buffType);
		}

		public void RemoveBuff(BuffBase.Type buffType)
		{
			activedBuffs.Remove(buffType);
		}

		public void RemoveAllBuff()
		{
			activedBuffs.Clear();
		}

		public bool ThrowBuffDice(BuffBase.Type buffType)
		{
			if (IsBuff(buffType) == true)
			{
				// Succeeds only when the buff is active and the roll in [0,1] is no greater than
				// the buff's dice value.
				if (UnityEngine.Random.value <= BuffBase.GetBuffBase(buffType).dice)
					return true;
			}

			return false;
		}
	}
}
