/*
 * Serializable OsData subclass that adds no fields or behaviour of its own.
 */
namespace Datas
{
	using System;

	[Serializable]
	public class PassiveEffect : OsData
	{
		public PassiveEffect()
		{

		}
	}
}
