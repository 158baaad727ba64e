// Stand-in for JsonFx.Json's JsonReader: Newtonsoft.Json parses the text, this builds the objects: type hints,
// converters, numbers as int/long/double, untyped arrays of one item type as typed arrays, untyped objects as
// Dictionary<string, object>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
	/// <summary>
	/// Parse errors surface as Newtonsoft.Json exceptions (JsonReaderException,
	/// JsonSerializationException), not as the JsonDeserializationException JsonFx throws itself.
	/// </summary>
	public class JsonReader
	{
		readonly JsonReaderSettings settings;
		readonly string input;

		public JsonReader(string input, JsonReaderSettings settings)
		{
			this.input = input;
			this.settings = settings ?? new JsonReaderSettings();
		}

		public object Deserialize() { return Read(Parse(), null); }

		public T Deserialize<T>() { return (T)Read(Parse(), typeof(T)); }

		JToken Parse()
		{
			var reader = new JsonTextReader(new StringReader(input ?? ""))
			{
				DateParseHandling = DateParseHandling.None,
				FloatParseHandling = FloatParseHandling.Double,
			};
			JToken token = JToken.ReadFrom(reader);
			if (reader.Read()) throw new JsonReaderException("JsonReader: text after the end of the value");
			return token;
		}

		// Reads a token into `type`; null or object means untyped.
		object Read(JToken token, Type type)
		{
			if (type == typeof(object)) type = null;
			if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
				return type != null && type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
			if (type != null)
				foreach (JsonConverter converter in settings.Converters)
				{
					if (converter.CanSimpleConvert(type)) return converter.ReadSimpleJson(type, Coerce(Read(token, null), converter.GetSimpleType(type)));
					if (converter.CanConvert(type) && token.Type == JTokenType.Object)
						return converter.ReadJson(type, (Dictionary<string, object>)ReadDictionary((JObject)token, typeof(Dictionary<string, object>)));
				}
			switch (token.Type)
			{
				case JTokenType.Object: return ReadObject((JObject)token, type);
				case JTokenType.Array: return ReadArray((JArray)token, type);
			}
			object value = ((JValue)token).Value;
			if (value is long) value = (long)value >= int.MinValue && (long)value <= int.MaxValue ? (object)(int)(long)value : value;
			else if (value is BigInteger) value = (double)(BigInteger)value;
			return type == null ? value : Coerce(value, type);
		}

		static object Coerce(object value, Type type)
		{
			if (value == null || type == null || type.IsInstanceOfType(value)) return value;
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type.IsEnum)
				return value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
			if (type == typeof(DateTime) && value is string)
				return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		object ReadObject(JObject token, Type type)
		{
			string hintName = settings.TypeHintName;
			JToken hint = string.IsNullOrEmpty(hintName) ? null : token[hintName];
			if (hint != null && hint.Type == JTokenType.String)
			{
				Type hinted = JsonMembers.Resolve((string)hint);
				if (hinted == null) throw new JsonSerializationException("JsonReader: no type named " + (string)hint);
				if (type == null || type.IsAssignableFrom(hinted)) type = hinted;
			}
			if (type == null || typeof(IDictionary).IsAssignableFrom(type) || (type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>)))
				return ReadDictionary(token, type ?? typeof(Dictionary<string, object>));
			if (type.IsAbstract || type.IsInterface) throw new JsonSerializationException("JsonReader: no type hint to build " + type.FullName);
			object result = Activator.CreateInstance(type, true);
			foreach (JProperty property in token.Properties())
			{
				if (property.Name == hintName) continue;
				MemberInfo member = JsonMembers.Find(type, property.Name);
				if (member == null) continue;
				Type memberType = JsonMembers.TypeOf(member);
				object value = Read(property.Value, memberType);
				if (value != null || !memberType.IsValueType) JsonMembers.Set(member, result, value);
			}
			return result;
		}

		object ReadDictionary(JObject token, Type type)
		{
			if (type.IsInterface) type = typeof(Dictionary<,>).MakeGenericType(type.GetGenericArguments());
			Type[] args = type.IsGenericType ? type.GetGenericArguments() : new Type[] { typeof(string), null };
			var result = (IDictionary)Activator.CreateInstance(type, true);
			foreach (JProperty property in token.Properties())
				if (property.Name != settings.TypeHintName)
					result[Coerce(property.Name, args[0])] = Read(property.Value, args[1]);
			return result;
		}

		object ReadArray(JArray token, Type type)
		{
			Type itemType = type == null ? null
				: type.IsArray ? type.GetElementType()
				: type.IsGenericType ? type.GetGenericArguments()[0] : null;
			var items = token.Select(t => Read(t, itemType)).ToList();
			if (type == null || type.IsArray)
			{
				if (itemType == null)
				{
					Type first = items.Count > 0 && items[0] != null ? items[0].GetType() : null;
					itemType = first != null && items.All(i => i != null && i.GetType() == first) ? first : typeof(object);
				}
				Array array = Array.CreateInstance(itemType, items.Count);
				for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
				return array;
			}
			if (type.IsInterface) type = typeof(List<>).MakeGenericType(itemType ?? typeof(object));
			object list = Activator.CreateInstance(type, true);
			MethodInfo add = type.GetMethod("Add", itemType == null ? new Type[] { typeof(object) } : new Type[] { itemType });
			foreach (object item in items) add.Invoke(list, new object[] { item });
			return list;
		}
	}
}
