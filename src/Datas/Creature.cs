/*
 * Base state for moving, fighting units: status, hp, mp, speed and a target structure. The
 * structure link is saved as an id, since the reference itself is never serialized: PrepareSave
 * copies the reference's id and PerformLoad looks that id up again.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using JsonFx.Json;
using System;
using UnityEngine;

namespace Datas
{
	[Serializable]
	public class Creature : Unit
	{
		public enum Status { Idle, Walk, Following, InStructure, Damaged, Spell, GoToTown, Dead }
		public Status status = Status.Idle;
		public ObscuredDouble hp;
		public ObscuredDouble hpMax;
		public ObscuredFloat mp;
		public ObscuredFloat mpMax;
		public float currentMoveSpeed;
		[JsonFx.Json.JsonIgnore]
		public float moveMaxSpeed = 1;
		public float targetX;
		[JsonFx.Json.JsonIgnore]
		public ObscuredDouble attack;
		[JsonFx.Json.JsonIgnore]
		[System.NonSerialized]
		public Structure targetStructure;
		public long targetStructureId;

		[JsonFx.Json.JsonIgnore]
		public CreatureSprite creatureSprite
		{
			get { return (CreatureSprite)this.sprite; }
		}

		public override void PrepareSave()
		{
			// Zero stands for no target; HasTarget and PerformLoad rely on it.
			this.targetStructureId = this.targetStructure != null ? this.targetStructure.id : 0;
		}

		public override void PerformLoad()
		{
			if (this.targetStructureId != 0)
			{
				// A unit found with this id that is not a Structure makes the cast throw
				// InvalidCastException; an id with no unit clears the target below.
				this.targetStructure = (Structure)SceneSingleton<Datas.DataManager>.Instance.player.FindUnit(this.targetStructureId);
				if (this.targetStructure == null)
				{
					Debug.Log("PerformLoad Error. Not Found Id : " + this.targetStructureId);
					this.targetStructureId = 0;
				}
			}
		}

		public bool HasTarget()
		{
			return this.targetStructureId != 0;
		}

		public bool isArrivedTarget()
		{
			return Mathf.Abs(x - targetX) < 0.05f;
		}


		/// <summary>
		/// A negative amount deals damage; the result is clamped to the range 0 to hpMax.
		/// </summary>
		public void AddHp(double hp)
		{
			this.hp += hp;
			if (this.hp > this.hpMax)
			{
				this.hp = this.hpMax;
			}
			if (this.hp < 0)
			{
				this.hp = 0;
			}
		}


		public virtual double GetAttack()
		{
			return this.attack;
		}

		public virtual double GetDamage(double attack)
		{
			return attack;
		}

		public override bool isPlay()
		{
			// Dead and GoToTown creatures are out of play whatever the base check says.
			return this.status != Status.Dead && this.status != Status.GoToTown && base.isPlay();
		}
	}
}
