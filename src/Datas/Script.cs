using System;
using System.Collections.Generic;

namespace Datas
{
	/// <summary>
	/// A line a hero or a monster says.
	/// </summary>
	[Serializable]
	public class Script : OsData
	{
		public enum Type { Common, Dead, Fight, Food, Info, Lobby, NeedFood, NeedToilet, NeedRest, Rest, Toilet, Win }
		public enum Owner { Hero, Monster }

		public static List<Script> scripts = new List<Script>();

		public Owner owner;
		// heroId or monsterId of the speaker.
		public string ownerId;
		public Type type;
		// The other side's id (a monsterId for a hero's line, a heroId for a monster's), "0" for any.
		public string targetId;
		public string text;

		public static void SetScripts(Script[] scripts)
		{
			Script.scripts = new List<Script>(scripts);
		}

		/// <summary>
		/// A random line of that speaker and type for that target, else one for any target ("0"), else
		/// null.
		/// </summary>
		public static Script GetScript(Owner owner, string ownerId, Type type, string targetId)
		{
			List<Script> found = FindScripts(owner, ownerId, type, targetId);
			if (found.Count == 0 && targetId != "0")
			{
				found = FindScripts(owner, ownerId, type, "0");
			}
			if (found.Count == 0)
			{
				return null;
			}
			return found[UnityEngine.Random.Range(0, found.Count)];
		}

		static List<Script> FindScripts(Owner owner, string ownerId, Type type, string targetId)
		{
			return scripts.FindAll(script => script.owner == owner && script.ownerId == ownerId && script.type == type && script.targetId == targetId);
		}
	}
}
