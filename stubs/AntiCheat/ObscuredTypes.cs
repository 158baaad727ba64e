// Stand-in for CodeStage Anti-Cheat Toolkit: the obscured types hold their value in the clear.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredInt : IEquatable<ObscuredInt>
	{
		/// <summary>
		/// Unity's serializer skips readonly fields, so this value is not kept when the struct is a
		/// serialized field. The toolkit's type is serialized by Unity. It also keeps its value
		/// mixed with a crypto key and tells its cheating detector about a change made in memory.
		/// Neither happens here.
		/// </summary>
		readonly int value;
		ObscuredInt(int value) { this.value = value; }
		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.value; }
		public static ObscuredInt operator ++(ObscuredInt a) { return a.value + 1; }
		public static ObscuredInt operator --(ObscuredInt a) { return a.value - 1; }
		public bool Equals(ObscuredInt other) { return value.Equals(other.value); }
		public override bool Equals(object obj) { return obj is ObscuredInt && Equals((ObscuredInt)obj); }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }
	}

	[Serializable]
	public struct ObscuredLong : IEquatable<ObscuredLong>
	{
		readonly long value;
		ObscuredLong(long value) { this.value = value; }
		public static implicit operator ObscuredLong(long value) { return new ObscuredLong(value); }
		public static implicit operator long(ObscuredLong value) { return value.value; }
		public static ObscuredLong operator ++(ObscuredLong a) { return a.value + 1; }
		public static ObscuredLong operator --(ObscuredLong a) { return a.value - 1; }
		public bool Equals(ObscuredLong other) { return value.Equals(other.value); }
		public override bool Equals(object obj) { return obj is ObscuredLong && Equals((ObscuredLong)obj); }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }
	}

	[Serializable]
	public struct ObscuredFloat : IEquatable<ObscuredFloat>
	{
		readonly float value;
		ObscuredFloat(float value) { this.value = value; }
		public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
		public static implicit operator float(ObscuredFloat value) { return value.value; }
		public static ObscuredFloat operator ++(ObscuredFloat a) { return a.value + 1; }
		public static ObscuredFloat operator --(ObscuredFloat a) { return a.value - 1; }
		public bool Equals(ObscuredFloat other) { return value.Equals(other.value); }
		public override bool Equals(object obj) { return obj is ObscuredFloat && Equals((ObscuredFloat)obj); }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }
	}

	[Serializable]
	public struct ObscuredDouble : IEquatable<ObscuredDouble>
	{
		readonly double value;
		ObscuredDouble(double value) { this.value = value; }
		public static implicit operator ObscuredDouble(double value) { return new ObscuredDouble(value); }
		public static implicit operator double(ObscuredDouble value) { return value.value; }
		public static ObscuredDouble operator ++(ObscuredDouble a) { return a.value + 1; }
		public static ObscuredDouble operator --(ObscuredDouble a) { return a.value - 1; }
		public bool Equals(ObscuredDouble other) { return value.Equals(other.value); }
		public override bool Equals(object obj) { return obj is ObscuredDouble && Equals((ObscuredDouble)obj); }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }
	}

	[Serializable]
	public struct ObscuredBool : IEquatable<ObscuredBool>
	{
		readonly bool value;
		ObscuredBool(bool value) { this.value = value; }
		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool value) { return value.value; }
		public bool Equals(ObscuredBool other) { return value == other.value; }
		public override bool Equals(object obj) { return obj is ObscuredBool && Equals((ObscuredBool)obj); }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }
	}

	// A class, as in the toolkit: the game assigns null to it.
	[Serializable]
	public sealed class ObscuredString : IEquatable<ObscuredString>
	{
		readonly string value;
		ObscuredString(string value) { this.value = value; }
		public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }
		public static implicit operator string(ObscuredString value) { return value == null ? null : value.value; }
		public bool Equals(ObscuredString other) { return (object)other != null && value == other.value; }
		public override bool Equals(object obj) { return Equals(obj as ObscuredString); }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value; }
	}
}
