// Stand-in for JsonFx.Json: which members are (de)serialized, and type hints resolved across the loaded assemblies.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace JsonFx.Json
{
	static class JsonMembers
	{
		static readonly Dictionary<Type, MemberInfo[]> members = new Dictionary<Type, MemberInfo[]>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		// Public instance fields and read-write properties, without [JsonIgnore] or [NonSerialized].
		public static MemberInfo[] Of(Type type)
		{
			lock (members)
			{
				MemberInfo[] found;
				if (members.TryGetValue(type, out found)) return found;
				var list = new List<MemberInfo>();
				foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
					if (!f.IsInitOnly && !f.IsNotSerialized && !f.IsDefined(typeof(JsonIgnoreAttribute), true)) list.Add(f);
				foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
					if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod() != null
						&& !p.IsDefined(typeof(JsonIgnoreAttribute), true)) list.Add(p);
				return members[type] = list.ToArray();
			}
		}

		public static MemberInfo Find(Type type, string name)
		{
			foreach (MemberInfo m in Of(type)) if (m.Name == name) return m;
			return null;
		}

		public static Type TypeOf(MemberInfo m) { return m is FieldInfo ? ((FieldInfo)m).FieldType : ((PropertyInfo)m).PropertyType; }

		public static object Get(MemberInfo m, object target)
		{
			return m is FieldInfo ? ((FieldInfo)m).GetValue(target) : ((PropertyInfo)m).GetValue(target, null);
		}

		public static void Set(MemberInfo m, object target, object value)
		{
			if (m is FieldInfo) ((FieldInfo)m).SetValue(target, value);
			else ((PropertyInfo)m).SetValue(target, value, null);
		}

		// A hint is a type's full name (an assembly-qualified name is taken too); null when no loaded assembly has it.
		public static Type Resolve(string name)
		{
			lock (types)
			{
				Type type;
				if (types.TryGetValue(name, out type)) return type;
				type = Type.GetType(name, false);
				if (type == null)
					foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
						if ((type = a.GetType(name, false)) != null) break;
				if (type != null) types[name] = type;
				return type;
			}
		}
	}
}
