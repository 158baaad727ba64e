// Stand-in for JsonFx.Json's JsonWriter: objects by their public members, with type hints and converters;
// the text itself is written by Newtonsoft.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace JsonFx.Json
{
	public class JsonWriter
	{
		/// <summary>
		/// The nesting limit is a fixed 64 here, and exceeding it throws Newtonsoft's
		/// JsonSerializationException; JsonFx takes its limit from JsonWriterSettings.MaxDepth,
		/// which defaults to 25, and throws its own exception type.
		/// </summary>
		const int MaxDepth = 64;
		readonly JsonWriterSettings settings;
		readonly JsonTextWriter output;
		int depth;

		public JsonWriter(StringBuilder output, JsonWriterSettings settings)
		{
			this.settings = settings ?? new JsonWriterSettings();
			this.output = new JsonTextWriter(new StringWriter(output, CultureInfo.InvariantCulture))
			{
				Formatting = this.settings.PrettyPrint ? Formatting.Indented : Formatting.None,
				FloatFormatHandling = FloatFormatHandling.Symbol,
			};
		}

		public void Write(string value) { output.WriteValue(value); output.Flush(); }
		public void Write(bool value) { output.WriteValue(value); output.Flush(); }
		public void Write(int value) { output.WriteValue(value); output.Flush(); }
		public void Write(long value) { output.WriteValue(value); output.Flush(); }
		public void Write(float value) { output.WriteValue(value); output.Flush(); }
		public void Write(double value) { output.WriteValue(value); output.Flush(); }

		public void Write(object value)
		{
			WriteValue(value);
			output.Flush();
		}

		void WriteValue(object value)
		{
			if (value == null) { output.WriteNull(); return; }
			Type type = value.GetType();
			foreach (JsonConverter converter in settings.Converters)
			{
				if (converter.CanSimpleConvert(type)) { converter.WriteSimpleJson(this, type, value); return; }
				if (converter.CanConvert(type)) { WriteValue(converter.WriteJson(type, value)); return; }
			}
			if (value is string || value is bool || value is char || value is decimal || type.IsPrimitive) output.WriteValue(value);
			else if (type.IsEnum) output.WriteValue(value.ToString());
			else if (value is DateTime) output.WriteValue(((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
			else
			{
				if (++depth > MaxDepth) throw new JsonSerializationException("JsonWriter: nesting deeper than " + MaxDepth + " at " + type.FullName);
				if (value is IDictionary)
				{
					output.WriteStartObject();
					foreach (DictionaryEntry entry in (IDictionary)value)
					{
						output.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
						WriteValue(entry.Value);
					}
					output.WriteEndObject();
				}
				else if (value is IEnumerable)
				{
					output.WriteStartArray();
					foreach (object item in (IEnumerable)value) WriteValue(item);
					output.WriteEndArray();
				}
				else
				{
					output.WriteStartObject();
					if (!string.IsNullOrEmpty(settings.TypeHintName))
					{
						output.WritePropertyName(settings.TypeHintName);
						output.WriteValue(type.FullName);
					}
					foreach (MemberInfo member in JsonMembers.Of(type))
					{
						output.WritePropertyName(member.Name);
						WriteValue(JsonMembers.Get(member, value));
					}
					output.WriteEndObject();
				}
				depth--;
			}
		}
	}
}
