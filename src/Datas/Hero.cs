/*
 * A visiting hero whose stats come from its HeroBase entry for its level and id, then a class
 * modifier, an optional legend boost and any number of mini shrinks. Gold, exp, attack, type and
 * buff type are not saved, so PerformLoad rebuilds them in the same order and puts the saved hp
 * and mp back. Rewards scale by upgrade values and the grade of the hero's floor.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Datas
{
	[Serializable]
	public class Hero : Creature
	{
		public enum Desire { Food, Toilet, Rest }
		[JsonFx.Json.JsonIgnore]
		public HeroBase.Type type = HeroBase.Type.Knight;
		public string heroId;
		[JsonFx.Json.JsonIgnore]
		public HeroBase.BuffType buffType;
		public bool isLegend = false;

		/// <summary>
		/// One slot per Desire value, each kept in the range 0 to 5 by AddDesireValue.
		/// </summary>
		public List<float> desires = new List<float>(new float[3]);

		[JsonFx.Json.JsonIgnore]
		public ObscuredDouble gold;
		
		[JsonFx.Json.JsonIgnore]
		public ObscuredDouble exp;

		/// <summary>
		/// Indexed by BuffType; a positive entry means the buff is active. PerformLoad pads the
		/// list to the BuffType count.
		/// </summary>
		public List<float> remainBuffDelays = new List<float>(new float[5]);

		public int miniCount = 0;

		public Hero()
		{

		}
		public Hero(string heroId, int level, bool isLegend)
		{
			// Levels below 1 are raised to 1 before the base lookup.
			if (level < 1)
			{
				level = 1;
			}
			this.level = level; 
			this.heroId = heroId;
			UpdateFromBase();
			hp = hpMax;
			mp = mpMax;
			floor = 0;
			direction = 1;
			foreach (Hero.Desire desire in Enum.GetValues(typeof(Hero.Desire)))
			{
				desires[(int)desire] = UnityEngine.Random.Range(3f, 5f);
			}
			status = Status.Walk;

			if(isLegend)
				MakeLegend();
		}

		public void MakeLegend()
		{
			isLegend = true;
			// The boosts multiply the current values, so a second call applies them again; hp and
			// mp are refilled to the new maximums.
			gold *= 15;
			attack *= 2;
			hpMax *= 3;
			mpMax *= 2;
			exp *= 4;
			hp = hpMax;
			mp = mpMax;
		}

		public void MakeMini()
		{
			// Each call multiplies by 0.7 again, so two calls leave 0.49 of the stats; miniCount
			// records how many times to replay this on load.
			miniCount++;
			attack *= 0.7f;
			hpMax *= 0.7f;
			mpMax *= 0.7f;
			hp *= 0.7f;
			mp *= 0.7f;
		}


		/// <summary>
		/// The base stats are taken again, then the legend and mini changes; the saved hp and mp
		/// stay.
		/// </summary>
		public override void PerformLoad()
		{
			double savedHp = hp;
			float savedMp = mp;
			int savedMiniCount = miniCount;
			UpdateFromBase();
			if (isLegend)
				MakeLegend();
			// Reset first because each MakeMini call increments miniCount again.
			miniCount = 0;
			for (int i = 0; i < savedMiniCount; i++)
				MakeMini();
			// Restored after the replays, since MakeLegend refills hp and mp.
			hp = savedHp;
			mp = savedMp;

			for (int i = this.remainBuffDelays.Count; i < Enum.GetNames(typeof(HeroBase.BuffType)).Length; i++)
			{
				this.remainBuffDelays.Add(0);
			}
			base.PerformLoad();
		}

		public void UpdateFromBase()
		{
			HeroBase heroBase = HeroBase.GetHeroBase(level, heroId);
			heroId = heroBase.heroId;
			type = heroBase.type;
			buffType = heroBase.buffType;
			name = heroBase.name;
			description = heroBase.description;
			gold = heroBase.gold;
			hpMax = heroBase.hp;
			mpMax = heroBase.mp;
			attack = heroBase.attack;
			exp = heroBase.exp;

			// Example for a knight: base hp 100 and attack 10 become hpMax 150 and attack 8. Other
			// types keep the current moveMaxSpeed.
			if (type == HeroBase.Type.Knight)
			{
				moveMaxSpeed = 1.4f;
				hpMax *= 1.5f;
				attack *= 0.8f;
			}
			else if (type == HeroBase.Type.Hunter)
			{
				moveMaxSpeed = 1.8f;
				attack *= 1.2f;
			}
			else if (type == HeroBase.Type.Wizard)
			{
				moveMaxSpeed = 1f;
				hpMax *= 0.8f;
				attack *= 1.5f;
			}
		}

		public void AddDesireValue(Desire desire, float value)
		{
			float newValue = desires[(int)desire] + value;
			if (newValue < 0)
			{
				newValue = 0;
			}
			else if (newValue > 5)
			{
				newValue = 5;
			}
			desires[(int)desire] = newValue;
		}

		public bool AddMpValue(float value)
		{
			// Returns false only when the result was clamped to 0 or mpMax; landing exactly on a
			// bound returns true.
			mp += value;
			if (mp < 0)
			{
				mp = 0;
				return false;
			}
			else if (mp > mpMax)
			{
				mp = mpMax;
				return false;
			}
			return true;
		}


		public double GetDieExp()
		{
			// Example: exp 10 with a KillHonorUp value of 0.5 gives 15.
			double value = (double)exp * (1 + UpgradeBase.GetUpgradeBase("KillHonorUp").GetValue());
			if (heroId == HeroBase.HeroKartaId)
			{
				value *= (1 + UpgradeBase.GetUpgradeBase("HeroKarta").GetValue());
			}
			return value;
		}

		public double GetDieExpWithFloor()
		{
			double value = GetDieExp();
			// Grade 2 or more doubles the reward; a null floor from GetFloor makes this throw
			// NullReferenceException.
			if (SceneSingleton<DataManager>.Instance.player.GetFloor(this.floor).grade >= 2)
			{
				value *= 2;
			}
			return value;
		}

		public string GetTypeString()
		{
			if (type == HeroBase.Type.Knight)
			{
				return "기사";
			}
			else if (type == HeroBase.Type.Hunter)
			{
				return "헌터";
			}
			else if (type == HeroBase.Type.Wizard)
			{
				return "마법사";
			}
			return "일반";
		}

		public override double GetAttack()
		{
			double atk = base.GetAttack();
			if (IsBuff(HeroBase.BuffType.Attack))
			{
				atk *= 1.5f;
			}
			return atk;
		}

		public override double GetDamage(double attack)
		{
			double damage = base.GetDamage(attack);
			if (IsBuff(HeroBase.BuffType.Defence))
			{
				damage /= 1.5f;
			}
			return damage;
		}

		public bool IsBuff(HeroBase.BuffType buffType)
		{
			return this.remainBuffDelays[(int)buffType] > 0;
		}

		public void SetBuff(HeroBase.BuffType buffType, float time = float.PositiveInfinity)
		{
			// The default infinite time keeps the buff on until a later call sets it to 0 or less.
			this.remainBuffDelays[(int)buffType] = time;
		}

		public double GetDieGold()
		{
			ObscuredDouble result = gold * (1 + UpgradeBase.GetUpgradeBase("KillGoldUp").GetValue());
			if (heroId == HeroBase.HeroKartaId)
			{
				result *= (1 + UpgradeBase.GetUpgradeBase("HeroKarta").GetValue());
			}
			return result;
		}

		public double GetDieGoldWithFloor()
		{
			double value = GetDieGold();
			if (SceneSingleton<DataManager>.Instance.player.GetFloor(this.floor).grade >= 1)
			{
				value *= 2;
			}
			return value;
		}
	}
}
