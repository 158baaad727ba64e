// Stand-in for JsonFx.Json (the customised build the game carries): settings, converters, attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace JsonFx.Json
{
	public class JsonReaderSettings
	{
		internal readonly List<JsonConverter> Converters = new List<JsonConverter>();
		public string TypeHintName { get; set; }
		public void AddTypeConverter(JsonConverter converter) { Converters.Add(converter); }
	}

	public class JsonWriterSettings
	{
		internal readonly List<JsonConverter> Converters = new List<JsonConverter>();
		public string TypeHintName { get; set; }
		/// <summary>
		/// PrettyPrint only switches Newtonsoft.Json's indentation on or off; JsonFx's own settings
		/// also let Tab and NewLine choose the indent and the line break.
		/// </summary>
		public bool PrettyPrint { get; set; }
		public void AddTypeConverter(JsonConverter converter) { Converters.Add(converter); }
	}

	// Converters come first: CanConvert types go through a dictionary (ReadJson/WriteJson), CanSimpleConvert
	// types through the primitive GetSimpleType names (ReadSimpleJson/WriteSimpleJson).
	public abstract class JsonConverter
	{
		public abstract bool CanConvert(Type t);
		public virtual bool CanSimpleConvert(Type t) { return false; }
		public virtual Type GetSimpleType(Type t) { return null; }
		public virtual object ReadSimpleJson(Type type, object value) { return value; }
		public virtual void WriteSimpleJson(JsonWriter writer, Type type, object value) { writer.Write(value); }
		public abstract object ReadJson(Type type, Dictionary<string, object> value);
		public abstract Dictionary<string, object> WriteJson(Type type, object value);

		public float CastFloat(object value) { return Convert.ToSingle(value, CultureInfo.InvariantCulture); }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class JsonIgnoreAttribute : Attribute { }

	public interface IDataReader
	{
		string ContentType { get; }
		object Deserialize(TextReader input, Type type);
	}
}
