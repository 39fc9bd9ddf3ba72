// Stand-in for Unity's UnityEngine.JsonUtility: fills the public and [SerializeField] fields of plain objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			return Convert(new Parser(json).Value(true), type, null);
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			var map = new Parser(json).Value(true) as Dictionary<string, object>;
			if (map != null) Fill(objectToOverwrite, map);
		}

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(MonoBehaviour) && t != typeof(ValueType); t = t.BaseType)
				list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))));
			return list;
		}
		static object Fill(object target, Dictionary<string, object> map)
		{
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				object v;
				if (!map.TryGetValue(f.Name, out v) || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
				f.SetValue(target, Convert(v, f.FieldType, f.GetValue(target)));
			}
			return target;
		}
		static object Convert(object v, Type type, object existing)
		{
			if (type == typeof(string)) return v == null ? "" : v is string ? v : v.ToString();
			if (type.IsEnum)
			{
				if (v is string && !(v is Num)) return Enum.Parse(type, (string)v);
				return Enum.ToObject(type, (long)Convert(v, typeof(long), null));
			}
			if (type == typeof(bool)) return v is bool ? v : v is Num && double.Parse(((Num)v).raw, CultureInfo.InvariantCulture) != 0;
			if (type.IsPrimitive || type == typeof(decimal))
			{
				string raw = v is Num ? ((Num)v).raw : v is bool ? ((bool)v ? "1" : "0") : "0";
				long l;
				if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) && type != typeof(float) && type != typeof(double))
					return System.Convert.ChangeType(l, type, CultureInfo.InvariantCulture);
				double d = double.Parse(raw, CultureInfo.InvariantCulture);
				return System.Convert.ChangeType(type == typeof(float) || type == typeof(double) ? d : Math.Truncate(d), type, CultureInfo.InvariantCulture);
			}
			if (type.IsArray)
			{
				var items = v as List<object> ?? new List<object>();
				Type e = type.GetElementType();
				Array a = Array.CreateInstance(e, items.Count);
				for (int i = 0; i < items.Count; i++) a.SetValue(Convert(items[i], e, null), i);
				return a;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				Type e = type.GetGenericArguments()[0];
				foreach (object item in v as List<object> ?? new List<object>()) list.Add(Convert(item, e, null));
				return list;
			}
			var map = v as Dictionary<string, object>;
			if (map == null) return type.IsValueType ? Activator.CreateInstance(type) : existing;
			// Any class is created and filled here, while Unity fills a nested class only when it
			// is marked [Serializable].
			object target = existing ?? Activator.CreateInstance(type, true);
			if (existing == null && !type.IsValueType) Engine.ApplySerializedDefaults(target);
			return Fill(target, map);
		}

		static void Write(StringBuilder sb, object v)
		{
			if (v == null) { sb.Append("null"); return; }
			Type t = v.GetType();
			if (v is string) { WriteString(sb, (string)v); return; }
			if (v is bool) { sb.Append((bool)v ? "true" : "false"); return; }
			if (t.IsEnum) { sb.Append(System.Convert.ToInt64(v)); return; }
			if (v is float) { sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture)); return; }
			if (v is double) { sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture)); return; }
			if (t.IsPrimitive || v is decimal) { sb.Append(System.Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
			if (v is IList)
			{
				sb.Append('[');
				bool first = true;
				foreach (object item in (IList)v) { if (!first) sb.Append(','); first = false; Write(sb, item); }
				sb.Append(']');
				return;
			}
			if (v is Object) { sb.Append("{\"instanceID\":").Append(((Object)v).GetInstanceID()).Append('}'); return; }
			sb.Append('{');
			bool firstField = true;
			foreach (FieldInfo f in Fields(t))
			{
				if (!firstField) sb.Append(',');
				firstField = false;
				WriteString(sb, f.Name);
				sb.Append(':');
				Write(sb, f.GetValue(v));
			}
			sb.Append('}');
		}
		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default: if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c); break;
				}
			sb.Append('"');
		}

		class Num { public string raw; public override string ToString() { return raw; } }

		class Parser
		{
			readonly string s;
			int i;
			public Parser(string s) { this.s = s; }
			void Skip() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
			public object Value(bool top)
			{
				Skip();
				if (i >= s.Length) throw new ArgumentException("JSON parse error: unexpected end");
				char c = s[i];
				if (c == '{')
				{
					i++;
					var map = new Dictionary<string, object>();
					Skip();
					if (s[i] == '}') { i++; return map; }
					while (true)
					{
						Skip();
						string key = Str();
						Skip();
						if (s[i] != ':') throw new ArgumentException("JSON parse error: missing ':' at " + i);
						i++;
						map[key] = Value(false);
						Skip();
						if (s[i] == ',') { i++; continue; }
						if (s[i] == '}') { i++; return map; }
						throw new ArgumentException("JSON parse error: unexpected '" + s[i] + "' at " + i);
					}
				}
				if (c == '[')
				{
					i++;
					var list = new List<object>();
					Skip();
					if (s[i] == ']') { i++; return list; }
					while (true)
					{
						list.Add(Value(false));
						Skip();
						if (s[i] == ',') { i++; continue; }
						if (s[i] == ']') { i++; return list; }
						throw new ArgumentException("JSON parse error: unexpected '" + s[i] + "' at " + i);
					}
				}
				if (c == '"') return Str();
				if (s.Substring(i).StartsWith("true")) { i += 4; return true; }
				if (s.Substring(i).StartsWith("false")) { i += 5; return false; }
				if (s.Substring(i).StartsWith("null")) { i += 4; return null; }
				int start = i;
				while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
				if (start == i) throw new ArgumentException("JSON parse error: unexpected '" + c + "' at " + i);
				return new Num { raw = s.Substring(start, i - start) };
			}
			string Str()
			{
				if (s[i] != '"') throw new ArgumentException("JSON parse error: expected string at " + i);
				i++;
				var sb = new StringBuilder();
				while (s[i] != '"')
				{
					char c = s[i++];
					if (c != '\\') { sb.Append(c); continue; }
					c = s[i++];
					switch (c)
					{
						case 'n': sb.Append('\n'); break;
						case 'r': sb.Append('\r'); break;
						case 't': sb.Append('\t'); break;
						case 'b': sb.Append('\b'); break;
						case 'f': sb.Append('\f'); break;
						case 'u': sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
						default: sb.Append(c); break;
					}
				}
				i++;
				return sb.ToString();
			}
		}
	}
}
