/*
 * Monster subtype whose constructor passes the position index as a float and true to the Monster
 * constructor.
 */
using System;
using UnityEngine;

namespace Datas
{
	[Serializable]
	public class Devil : Monster
	{
		public Devil()
		{

		}

		public Devil(string monsterId, int floor, int positionIndex) : base(monsterId, floor, (float)positionIndex, true)
		{

		}
	}
}
