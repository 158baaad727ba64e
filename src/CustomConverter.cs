/*
 * Lets JsonFx read and write Unity Vector3 values and the anti-cheat obscured number, bool and
 * string types. Vector3 goes through the dictionary path: WriteJson emits an object with x, y and
 * z keys, and ReadJson rebuilds the vector from those three keys. Each obscured type goes through
 * the simple path: GetSimpleType and CanSimpleConvert name the six supported types and their plain
 * primitive, and the read and write methods cast between the two.
 */
using System.Collections.Generic;
using JsonFx.Json;
using System;
using UnityEngine;
using Datas;
using CodeStage.AntiCheat.ObscuredTypes;

public class CustomConverter : JsonConverter
{
	public CustomConverter() { }

	/// <summary>
	/// Only Vector3 takes the dictionary path; obscured types are handled by the simple-conversion
	/// methods instead.
	/// </summary>
	public override bool CanConvert(Type type)
	{
		return type == typeof(Vector3);
	}

	public override Type GetSimpleType(Type t)
	{
		if (t == typeof(ObscuredDouble)) return typeof(double);
		if (t == typeof(ObscuredInt)) return typeof(int);
		if (t == typeof(ObscuredFloat)) return typeof(float);
		if (t == typeof(ObscuredBool)) return typeof(bool);
		if (t == typeof(ObscuredLong)) return typeof(long);
		if (t == typeof(ObscuredString)) return typeof(string);

		return null;
	}

	public override bool CanSimpleConvert(Type t)
	{
		return
			t == typeof(ObscuredDouble) ||
			t == typeof(ObscuredInt) ||
			t == typeof(ObscuredFloat) ||
			t == typeof(ObscuredBool) ||
			t == typeof(ObscuredLong) ||
			t == typeof(ObscuredString);
	}

	/// <summary>
	/// Each branch unboxes value to the exact primitive before converting, so a boxed value of
	/// another type, such as an int where a double is expected, throws InvalidCastException.
	/// Unlisted types return null.
	/// </summary>
	public override object ReadSimpleJson(Type type, object value)
	{
		if (type == typeof(ObscuredDouble))
		{
			return (ObscuredDouble)(double)value;
		}
		else if (type == typeof(ObscuredInt))
		{
			return (ObscuredInt)(int)value;
		}
		else if (type == typeof(ObscuredFloat))
		{
			return (ObscuredFloat)(float)value;
		}
		else if (type == typeof(ObscuredBool))
		{
			return (ObscuredBool)(bool)value;
		}
		else if (type == typeof(ObscuredLong))
		{
			return (ObscuredLong)(long)value;
		}
		else if (type == typeof(ObscuredString))
		{
			return (ObscuredString)(string)value;
		}

		return null;
	}

	public override object ReadJson(Type type,
		Dictionary<string, object> values)
	{
		if (type == typeof(Vector3))
		{
			// A missing x, y or z key throws KeyNotFoundException.
			return new Vector3(CastFloat(values["x"]), CastFloat(values["y"]), CastFloat(values["z"]));
		}
		return null;
	}

	public override void WriteSimpleJson(JsonWriter writer, Type type, object value)
	{
		// Unlisted types write nothing.
		if (type == typeof(ObscuredDouble))
		{
			writer.Write((double)(ObscuredDouble)value);
		}
		else if (type == typeof(ObscuredInt))
		{
			writer.Write((int)(ObscuredInt)value);
		}
		else if (type == typeof(ObscuredFloat))
		{
			writer.Write((float)(ObscuredFloat)value);
		}
		else if (type == typeof(ObscuredBool))
		{
			writer.Write((bool)(ObscuredBool)value);
		}
		else if (type == typeof(ObscuredLong))
		{
			writer.Write((long)(ObscuredLong)value);
		}
		else if (type == typeof(ObscuredString))
		{
			writer.Write((string)(ObscuredString)value);
		}
	}

	public override Dictionary<string, object> WriteJson(Type type,
		object value)
	{
		if (type == typeof(Vector3))
		{
			Vector3 vector3 = (Vector3)value;
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("x", vector3.x);
			dictionary.Add("y", vector3.y);
			dictionary.Add("z", vector3.z);
			return dictionary;
		}
		return null;
	}
}
