/*
 * One floor of the player's building, with a type and a grade from 0 to 2 that is recomputed from
 * upgrade levels and fountains rather than saved.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Datas
{
	[Serializable]
	public class Floor : Unit
	{
		public enum Type { Normal, Lobby, Devil}
		public Type type;

		[JsonFx.Json.JsonIgnore]
		public ObscuredInt grade = 0;

		public Floor() { }

		public Floor(Type type, int floor)
		{
			this.floor = floor;
			this.type = type;
			UpdateGrade();
		}

		public override void PerformLoad()
		{
			UpdateGrade();
		}

		public void UpdateGrade()
		{
			// Floor 0 is skipped and keeps its current grade.
			if (this.floor != 0)
			{
				int premiumLevel = UpgradeBase.GetUpgradeBase("PremiumRemodeling").currentLevel;
				int wallLevel = UpgradeBase.GetUpgradeBase("WallRemodeling").currentLevel;

				grade = 0;
				// Example: floor 3 with wall level 5 and premium level 2 gets grade 1; one
				// fountain on it raises that to 2.
				if (this.floor <= wallLevel)
				{
					grade++;
				}

				if (this.floor <= premiumLevel)
				{
					grade++;
				}

				List<Structure> structures = SceneSingleton<DataManager>.Instance.player.GetUnits<Structure>(this.floor, true);
				foreach (var structure in structures)
				{
					// Fountains add a point only while grade is below 2, so the grade never
					// exceeds 2.
					if (structure.structureId == StructureBase.SpecialId.Fountain.ToString() && grade < 2)
					{
						grade++;
					}
				}
			}
		}

		public static string GetFloorName(int floorNumber)
		{
			Floor floor = SceneSingleton<Datas.DataManager>.Instance.player.GetFloor(floorNumber);
			if (floor != null)
			{
				if (floor.type == Type.Lobby)
				{
					return "매표소";
				}
				else if(floor.type == Type.Devil)
				{
					return "마왕층";
				}
				else
				{
					return floor.floor.ToString() + "층";
				}
			}
			// Empty when the player has no floor with this number; normal floors show their number
			// followed by a suffix.
			return string.Empty;
		}
	}
}
