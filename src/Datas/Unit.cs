using JsonFx.Json;
using System;

namespace Datas
{
	/// <summary>
	/// Anything placed in the tower: floors, creatures and structures.
	/// </summary>
	[Serializable]
	public class Unit : OsData
	{
		// The last id given out. Player.lastCreatedId keeps it in the save.
		public static long lastCreatedId = 0;

		public long id;
		public int floor;
		public float x;
		public float y;
		public int direction = 1;
		public long level;
		public string name;
		public string description;
		// Seconds left until the unit is built; a unit is in play once it reaches 0.
		public float remainBuildDelay;
		public float buildDelay;

		[JsonIgnore]
		[NonSerialized]
		public UnitSprite sprite;

		public Unit()
		{
			CreateId();
		}

		public void CreateId()
		{
			id = ++lastCreatedId;
		}

		public virtual bool isPlay()
		{
			return remainBuildDelay <= 0;
		}

		public virtual void PrepareSave()
		{
		}

		public virtual void PerformLoad()
		{
		}
	}
}
