/*
 * Serializable data type with no members of its own beyond those of OsData.
 */
using System;
using UnityEngine;

namespace Datas
{
	[Serializable]
	public class Achivements : OsData
	{

	}
}
