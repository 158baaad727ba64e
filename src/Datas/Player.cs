using CodeStage.AntiCheat.ObscuredTypes;
using JsonFx.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Datas
{
	/// <summary>
	/// The whole saved state of a game and the rules that change it. DataManager saves it as JSON.
	/// </summary>
	[Serializable]
	public class Player
	{
		public enum Treasure { Gold, TreasureKey, Diamond, Honor, Money }
		public enum ResetBaseType { Merge, AllReplace, Rebirth }

		// The exp from honor h to h+1 is HonorExpSeed × HonorExpGrowth^(h-1).
		public static readonly double HonorExpSeed = 10;
		public static readonly double HonorExpGrowth = 1.08;
		public static readonly float DefaultReputationMax = 100;
		// A full reputation gauge empties in this many seconds once active.
		public static readonly float ActiveReputationSeconds = 60;

		#region Events

		public static Action<string, double> UpdatedUpgardeLevelEvent = (keyName, level) => { };
		public static Action UpdatedHonorEvent = () => { };
		public static Action<Treasure> UpdatedTreasureEvent = treasure => { };
		public static Action<double> UpdatedHonorExpEvent = exp => { };
		public static Action<QuestBase> UpdatedQuestAchievedEvent = questBase => { };
		public static Action<QuestBase> UpdatedQuestLevelEvent = questBase => { };
		public static Action<QuestBase.KeyName, long> UpdatedQuestValueEvent = (keyName, value) => { };
		public static Action<Unit> UpdatedUnitEvent = unit => { };
		public static Action UpdatedReputationActiveEvent = () => { };
		public static Action<string, long> UpdatedMonsterLevelEvent = (monsterId, level) => { };

		#endregion

		// Floors are kept in ascending floor order.
		public List<Unit> units = new List<Unit>();
		public long lastCreatedId;

		public ObscuredDouble gold = 0;
		public ObscuredDouble treasureKey = 0;
		public ObscuredDouble diamond = 0;
		public ObscuredInt honor = 1;
		public ObscuredDouble honorExp = 0;
		public ObscuredDouble nextHonorExp = HonorExpSeed;
		// The highest honor ever reached; a rebirth keeps it.
		public ObscuredInt topHonor = 1;

		// Rebirths so far, starting at 0.
		public int stackedRebirthCount;
		public int stackedFloorCount;
		public double totalKeyCount;
		public double totalGoldCount;

		public Dictionary<string, long> monsterLevels = new Dictionary<string, long>();
		// Upgrade levels by key; the fraction is the progress of a running level-up.
		public Dictionary<string, double> upgradeLevels = new Dictionary<string, double>();
		// Quest levels (from 1) and values by key name.
		public Dictionary<string, int> questLevels = new Dictionary<string, int>();
		public Dictionary<string, long> questValues = new Dictionary<string, long>();

		[JsonIgnore]
		public float gameSpeed = 1;

		public float reputation;
		public float reputationMax = DefaultReputationMax;
		// 1 while reputation is active: from a full gauge until it drains, or while reputation time runs.
		public int reputaionActived;
		// Seconds left of each timer.
		public double reputationTimeRemainTime;
		public double reputationBuffRemainTime;
		public double keyBuffRemainTime;
		public double honorBuffRemainTime;

		public int attendanceCount;
		public string attendanceDate = string.Empty;
		public int detectedHack;
		public int isAdmin;
		public double realElapsedTime;
		public double virtualElapsedTime;
		// UTC ticks of the last pause, 0 when none is pending.
		public long pauseTime;

		public void ResetActions()
		{
			UpdatedUpgardeLevelEvent = (keyName, level) => { };
			UpdatedHonorEvent = () => { };
			UpdatedTreasureEvent = treasure => { };
			UpdatedHonorExpEvent = exp => { };
			UpdatedQuestAchievedEvent = questBase => { };
			UpdatedQuestLevelEvent = questBase => { };
			UpdatedQuestValueEvent = (keyName, value) => { };
			UpdatedUnitEvent = unit => { };
			UpdatedReputationActiveEvent = () => { };
			UpdatedMonsterLevelEvent = (monsterId, level) => { };
		}

		#region Treasure, honor and reputation

		/// <summary>
		/// Adds (or, when negative, takes) a treasure. Honor goes to AddHonorExp: a gain is doubled
		/// by the honor buff and doubled again while reputation is active. Keys gained count for the
		/// TreasureKey quest. Money is never held.
		/// </summary>
		public void AddTreasure(double value, Treasure type)
		{
			switch (type)
			{
				case Treasure.Gold:
					gold = gold + value;
					break;
				case Treasure.TreasureKey:
					treasureKey = treasureKey + value;
					if (value > 0)
					{
						AddQuestValue(QuestBase.KeyName.TreasureKey, (int)Math.Min(value, int.MaxValue));
					}
					break;
				case Treasure.Diamond:
					diamond = diamond + value;
					break;
				case Treasure.Honor:
					if (value > 0)
					{
						if (honorBuffRemainTime > 0)
						{
							value *= 2;
						}
						if (reputaionActived == 1)
						{
							value *= 2;
						}
					}
					AddHonorExp(value);
					return;
				default:
					return;
			}
			UpdatedTreasureEvent(type);
		}

		public static double GetNextHonorExp(int honor)
		{
			return CurrencyConverter.ToExtensionCurrency(HonorExpSeed * Math.Pow(HonorExpGrowth, honor - 1));
		}

		/// <summary>
		/// Each time the exp reaches nextHonorExp, honor rises by one and the rest carries over. A
		/// loss never goes below 0 exp nor lowers honor.
		/// </summary>
		public void AddHonorExp(double exp)
		{
			honorExp = Math.Max(0, honorExp + exp);
			while (honorExp >= nextHonorExp)
			{
				honorExp = honorExp - nextHonorExp;
				honor++;
				nextHonorExp = GetNextHonorExp(honor);
				if (honor > topHonor)
				{
					topHonor = honor;
				}
				SetQuestValue(QuestBase.KeyName.Honor, honor);
				UpdatedHonorEvent();
				UpdatedTreasureEvent(Treasure.Honor);
			}
			UpdatedHonorExpEvent(exp);
		}

		/// <summary>
		/// Moves the reputation gauge within 0..reputationMax; the reputation buff doubles a gain. A
		/// full gauge makes reputation active.
		/// </summary>
		public void AddReputation(int value)
		{
			double delta = value;
			if (delta > 0 && reputationBuffRemainTime > 0)
			{
				delta *= 2;
			}
			reputation = (float)Math.Max(0, Math.Min(reputationMax, reputation + delta));
			if (reputation >= reputationMax)
			{
				SetReputationActive(1);
			}
		}

		/// <summary>
		/// Makes reputation active for that many more seconds, whatever the gauge holds.
		/// </summary>
		public void RunReputationTime(double seconds)
		{
			reputationTimeRemainTime = reputationTimeRemainTime + seconds;
			SetReputationActive(1);
		}

		/// <summary>
		/// Runs while reputation is active. Once no reputation time is left the gauge drains, and
		/// reputation stops when it is empty.
		/// </summary>
		public void RunActivedReputation(float deltaTime)
		{
			if (reputationTimeRemainTime > 0)
			{
				return;
			}
			reputation = Math.Max(0, reputation - reputationMax * deltaTime / ActiveReputationSeconds);
			if (reputation <= 0)
			{
				SetReputationActive(0);
			}
		}

		void SetReputationActive(int active)
		{
			if (reputaionActived != active)
			{
				reputaionActived = active;
				UpdatedReputationActiveEvent();
			}
		}

		#endregion

		#region Quests, monsters and upgrades

		public int GetQuestLevel(QuestBase.KeyName keyName)
		{
			int level;
			return questLevels.TryGetValue(keyName.ToString(), out level) ? level : 1;
		}

		public void SetQuestLevel(QuestBase.KeyName keyName, int level)
		{
			questLevels[keyName.ToString()] = level;
		}

		public long GetQuestValue(QuestBase.KeyName keyName)
		{
			long value;
			questValues.TryGetValue(keyName.ToString(), out value);
			return value;
		}

		public void AddQuestValue(QuestBase.KeyName keyName, int value)
		{
			SetQuestValue(keyName, GetQuestValue(keyName) + value);
		}

		public void SetQuestValue(QuestBase.KeyName keyName, long value)
		{
			QuestBase questBase = QuestBase.GetQuestBase(keyName.ToString());
			bool wasAchieved = questBase != null && questBase.isAchieved();
			questValues[keyName.ToString()] = value;
			UpdatedQuestValueEvent(keyName, value);
			if (questBase != null && wasAchieved == false && questBase.isAchieved())
			{
				UpdatedQuestAchievedEvent(questBase);
			}
		}

		public void AddMonsterLevel(string monsterId, int addValue)
		{
			long level;
			monsterLevels.TryGetValue(monsterId, out level);
			level += addValue;
			monsterLevels[monsterId] = level;
			UpdatedMonsterLevelEvent(monsterId, level);
		}

		#endregion

		#region Time

		public void AddElapsedTime(float deltaTime)
		{
			realElapsedTime += deltaTime;
			virtualElapsedTime += deltaTime * gameSpeed;
		}

		public void SetPauseTime()
		{
			pauseTime = DateTime.UtcNow.Ticks;
		}

		/// <summary>
		/// Seconds since SetPauseTime, also across a restart; 0 when no pause is pending.
		/// </summary>
		public double GetPauseSeconds()
		{
			if (pauseTime == 0)
			{
				return 0;
			}
			return Math.Max(0, (DateTime.UtcNow.Ticks - pauseTime) / (double)TimeSpan.TicksPerSecond);
		}

		public void InitPauseTime()
		{
			pauseTime = 0;
		}

		#endregion

		#region Units

		/// <summary>
		/// A new list of the units of type T, on one floor (-1: all) and, if onlyPlaying, only those in
		/// play.
		/// </summary>
		public List<T> GetUnits<T>(int floor = -1, bool onlyPlaying = false) where T : Unit
		{
			List<T> result = new List<T>();
			foreach (Unit unit in units)
			{
				T item = unit as T;
				if (item != null && (floor == -1 || item.floor == floor) && (onlyPlaying == false || item.isPlay()))
				{
					result.Add(item);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null when there is no such floor.
		/// </summary>
		public Floor GetFloor(int floorNumber)
		{
			foreach (Unit unit in units)
			{
				if (unit is Floor && unit.floor == floorNumber)
				{
					return (Floor)unit;
				}
			}
			return null;
		}

		public Floor GetFloor(Floor.Type type)
		{
			foreach (Unit unit in units)
			{
				if (unit is Floor && ((Floor)unit).type == type)
				{
					return (Floor)unit;
				}
			}
			return null;
		}

		/// <summary>
		/// The highest floor number, which is the devil's floor.
		/// </summary>
		public int GetTopFloor()
		{
			int top = 0;
			foreach (Unit unit in units)
			{
				if (unit is Floor && unit.floor > top)
				{
					top = unit.floor;
				}
			}
			return top;
		}

		public Unit FindUnit(long id)
		{
			return units.Find(unit => unit.id == id);
		}

		public Monster FindMonsterWithId(string monsterId)
		{
			foreach (Unit unit in units)
			{
				if (unit is Monster && ((Monster)unit).monsterId == monsterId)
				{
					return (Monster)unit;
				}
			}
			return null;
		}

		/// <summary>
		/// Adds a unit unless it is already here (sprites call this for units loaded from the list); a
		/// floor goes in floor order.
		/// </summary>
		public void AddUnit(Unit unit)
		{
			if (units.Contains(unit))
			{
				return;
			}
			int index = units.Count;
			if (unit is Floor)
			{
				index = units.FindIndex(other => other is Floor && other.floor > unit.floor);
				if (index < 0)
				{
					index = units.Count;
				}
			}
			units.Insert(index, unit);
			UpdatedUnitEvent(unit);
		}

		public void RemoveUnit(Unit unit)
		{
			if (units.Remove(unit))
			{
				if (unit is Monster)
					((Monster)unit).Release();
				UpdatedUnitEvent(unit);
			}
		}

		/// <summary>
		/// Makes floor floorNumber a new normal floor: everything from that floor up (the devil's
		/// floor, the devil, the pets) moves one floor up.
		/// </summary>
		public Floor InsertNewFloor(int floorNumber)
		{
			foreach (Unit unit in units)
			{
				if (unit.floor >= floorNumber)
				{
					unit.floor++;
					if (unit is Floor)
					{
						((Floor)unit).UpdateGrade();
					}
				}
			}
			Floor floor = new Floor(Floor.Type.Normal, floorNumber);
			AddUnit(floor);
			return floor;
		}

		public int GetMonsterCount(string monsterId)
		{
			return units.FindAll(unit => unit is Monster && ((Monster)unit).monsterId == monsterId).Count;
		}

		public int GetStructureCount(string structureId)
		{
			return units.FindAll(unit => unit is Structure && ((Structure)unit).structureId == structureId).Count;
		}

		public bool IsExistStructureType(int fromFloor, int toFloor, StructureBase.Type type)
		{
			return units.Exists(unit => unit is Structure && ((Structure)unit).type == type && unit.floor >= fromFloor && unit.floor <= toFloor);
		}

		#endregion

		#region Reset

		/// <summary>
		/// Merge fits a loaded save to the current tables, adding what is missing. AllReplace starts a
		/// new game. Rebirth starts a new tower and keeps keys, diamonds, the upgrades not bought with
		/// gold, the buff timers, quests, attendance and the lifetime counters.
		/// </summary>
		public void ResetDatas(ResetBaseType resetBaseType)
		{
			if (resetBaseType == ResetBaseType.Merge)
			{
				foreach (MonsterBase monsterBase in MonsterBase.monsterBases.Values)
				{
					if (monsterLevels.ContainsKey(monsterBase.monsterId) == false)
					{
						monsterLevels[monsterBase.monsterId] = monsterBase.type == MonsterBase.Type.Devil ? 1 : 0;
					}
				}
				foreach (string keyName in UpgradeBase.upgradeBases.Keys)
				{
					if (upgradeLevels.ContainsKey(keyName) == false)
					{
						upgradeLevels[keyName] = 0;
					}
				}
				foreach (QuestBase.KeyName keyName in Enum.GetValues(typeof(QuestBase.KeyName)))
				{
					if (questLevels.ContainsKey(keyName.ToString()) == false)
					{
						questLevels[keyName.ToString()] = 1;
					}
					if (questValues.ContainsKey(keyName.ToString()) == false)
					{
						questValues[keyName.ToString()] = keyName == QuestBase.KeyName.Honor ? (int)honor : 0;
					}
				}
				if (nextHonorExp <= 0)
				{
					nextHonorExp = GetNextHonorExp(honor);
				}
				if (reputationMax <= 0)
				{
					reputationMax = DefaultReputationMax;
				}
				if (attendanceDate == null)
				{
					attendanceDate = string.Empty;
				}
			}
			else if (resetBaseType == ResetBaseType.AllReplace)
			{
				CopyFields(new Player());
				ResetDatas(ResetBaseType.Merge);
				ResetAllUnits();
			}
			else if (resetBaseType == ResetBaseType.Rebirth)
			{
				Player kept = (Player)MemberwiseClone();
				CopyFields(new Player());

				treasureKey = kept.treasureKey;
				diamond = kept.diamond;
				topHonor = kept.topHonor;
				stackedRebirthCount = kept.stackedRebirthCount + 1;
				stackedFloorCount = kept.stackedFloorCount;
				totalKeyCount = kept.totalKeyCount;
				totalGoldCount = kept.totalGoldCount;
				questLevels = kept.questLevels;
				questValues = kept.questValues;
				reputationBuffRemainTime = kept.reputationBuffRemainTime;
				keyBuffRemainTime = kept.keyBuffRemainTime;
				honorBuffRemainTime = kept.honorBuffRemainTime;
				attendanceCount = kept.attendanceCount;
				attendanceDate = kept.attendanceDate;
				detectedHack = kept.detectedHack;
				isAdmin = kept.isAdmin;
				realElapsedTime = kept.realElapsedTime;
				virtualElapsedTime = kept.virtualElapsedTime;
				lastCreatedId = kept.lastCreatedId;
				foreach (var item in kept.upgradeLevels)
				{
					UpgradeBase upgradeBase = UpgradeBase.GetUpgradeBase(item.Key);
					if (upgradeBase == null || upgradeBase.treasureType != Treasure.Gold)
					{
						upgradeLevels[item.Key] = item.Value;
					}
				}
				questValues[QuestBase.KeyName.Honor.ToString()] = honor;

				ResetDatas(ResetBaseType.Merge);
				ResetAllUnits();
			}
		}

		void CopyFields(Player other)
		{
			foreach (FieldInfo field in typeof(Player).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				field.SetValue(this, field.GetValue(other));
			}
		}

		/// <summary>
		/// Replaces the units with the starting tower: the lobby with the tower gate, floor 1 with
		/// three build buttons, and the devil's floor 2 with the devil.
		/// </summary>
		public void ResetAllUnits()
		{
			units = new List<Unit>();
			WorldManager worldManager = WorldManager.Instance;

			AddUnit(new Floor(Floor.Type.Lobby, 0));
			AddUnit(new Floor(Floor.Type.Normal, 1));
			AddUnit(new Floor(Floor.Type.Devil, 2));

			float gateX = worldManager != null ? worldManager.towerGateSprite.transform.localPosition.x : 0;
			AddUnit(new Structure(StructureBase.Type.TowerGate, 0, gateX));
			for (int i = 0; i < 3; i++)
			{
				AddUnit(new Structure(StructureBase.Type.BuildButton, 1, worldManager != null ? worldManager.GetFloorPositionX(i) : 0));
			}

			AddUnit(new Devil(MonsterBase.DevilId, 2, 0));
		}

		#endregion
	}
}
