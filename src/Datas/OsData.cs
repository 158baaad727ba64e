using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Datas
{
	/// <summary>
	/// Base of the game's data objects: the tables, the units and the account.
	/// </summary>
	[Serializable]
	public class OsData
	{
		/// <summary>
		/// A member-wise copy: the copy shares lists and other objects with the original.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// A full copy of everything this object holds, except [NonSerialized] fields, which the copy
		/// leaves at their defaults (a unit's sprite, a creature's target structure).
		/// </summary>
		public object DeepCopy()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Serialize(stream, this);
				stream.Position = 0;
				return formatter.Deserialize(stream);
			}
		}
	}
}
