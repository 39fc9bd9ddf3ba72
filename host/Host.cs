// The host: does Unity's part for the project's scripts — creates what a scene would hold, applies options, runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
	static readonly Dictionary<string, string[]> sceneContents = new Dictionary<string, string[]>();

	public static int Main(string[] args)
	{
		try { Run(args); }
		catch (ArgumentException e) { Console.Error.WriteLine("host: " + e.Message); return 2; }
		return 0;
	}

	/// <summary>Applies the options in order (see README).</summary>
	public static void Run(params string[] args)
	{
		sceneContents.Clear();
		SetDrone("127.0.0.1");
		SetWeb("http://127.0.0.1:8000");
		Engine.SceneLoaded = name =>
		{
			string[] list;
			if (sceneContents.TryGetValue(name, out list)) foreach (string c in list) Create(c);
		};
		for (int i = 0; i < args.Length; i++)
		{
			string a = args[i];
			Func<string> next = () => { if (++i >= args.Length) throw new ArgumentException(a + " needs a value"); return args[i]; };
			switch (a)
			{
				case "--data": Application.SetPersistentDataPath(next()); break;
				case "--scene": SceneManager.SetActive(next()); break;
				case "--drone": SetDrone(next()); break;
				case "--web": SetWeb(next()); break;
				case "--ssid": com.pellato.wifimanager.WiFiManager.Ssid = next(); com.pellato.wifimanager.WiFiManager.Connected = true; break;
				case "--pref": { string[] kv = Split(next(), '='); PlayerPrefs.SetString(kv[0], kv[1]); break; }
				case "--axis": { string[] kv = Split(next(), '='); Input.SetAxis(kv[0], Float(kv[1])); break; }
				case "--key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), next(), true)); break;
				case "--location": { float[] v = Floats(next()); Input.SetLocation(v[0], v[1]); break; }
				case "--in": { string scene = next(); sceneContents[scene] = next().Split(','); break; }
				case "--add": Create(next()); break;
				case "--set": Set(next()); break;
				case "--call": Engine.RunStarts(); Call(next()); break;
				case "--click": Engine.RunStarts(); Click(FindComponent(next()).gameObject); break;
				case "--drag": { Engine.RunStarts(); GameObject go = FindComponent(next()).gameObject; Drag(go, Floats(next())); break; }
				case "--run": Engine.Run(Float(next())); break;
				case "--dump": Dump(); break;
				default:
					if (a.StartsWith("--")) throw new ArgumentException("unknown option " + a);
					Create(a);
					break;
			}
		}
	}

	/// <summary>Every address the code names for the drone points at this setting (default: this machine).</summary>
	static void SetDrone(string address)
	{
		DroneConnection.ipAddress = address;
		SkyViper2015CamComms.ipAddress = address;
	}
	/// <summary>The maker's web servers and the map services: the web services stand-in at this address.</summary>
	static void SetWeb(string url)
	{
		url = url.TrimEnd('/');
		AppUpdateCheck.versionManagerUrl = url + "/v1.1/version_check.php?app_id=3&platform_id=2";
		FirmwareDownload.directoryUrl = url + "/V2450GPS/stable/";
		UbloxDownload.serverUrl = url + "/GetOfflineData.ashx?gnss=gps&format=mga&period=5&resolution=1";
		OnlineMaps.tileServer = url;
		OnlineMapsFindLocation.searchServer = url;
	}

	static string[] Split(string s, char c)
	{
		int i = s.IndexOf(c);
		if (i <= 0) throw new ArgumentException("expected NAME" + c + "VALUE: " + s);
		return new[] { s.Substring(0, i), s.Substring(i + 1) };
	}
	static float Float(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
	static float[] Floats(string s) { return s.Split(',').Select(Float).ToArray(); }

	static IEnumerable<Assembly> Assemblies()
	{
		yield return Assembly.Load("Assembly-CSharp");
		yield return typeof(GameObject).Assembly;
		yield return Assembly.Load("Plugins");
	}
	static Type FindType(string name)
	{
		foreach (Assembly asm in Assemblies())
		{
			Type t = asm.GetType(name) ?? asm.GetTypes().FirstOrDefault(x => x.Name == name);
			if (t != null) return t;
		}
		throw new ArgumentException("unknown type " + name);
	}
	static Component FindComponent(string typeName)
	{
		Type t = FindType(typeName);
		Component c = Engine.SceneObjects().SelectMany(g => g.GetComponents(t)).FirstOrDefault();
		if (c == null) throw new ArgumentException("no " + typeName + " in the scene");
		return c;
	}

	/// <summary>A GameObject holding the component (A+B: both on one object), its serialized references filled as a scene would.</summary>
	public static void Create(string spec)
	{
		string[] names = spec.Split('+');
		foreach (string n in names)
			if (!typeof(Component).IsAssignableFrom(FindType(n)) || FindType(n).IsAbstract) throw new ArgumentException(n + " is not a component");
		var go = new GameObject(names[0]);
		go.SetActive(false);
		foreach (Component c in names.Select(n => go.AddComponent(FindType(n))).ToList()) FillReferences(c, 0);
		go.SetActive(true);
	}
	static void FillReferences(Component c, int depth)
	{
		foreach (FieldInfo f in Engine.SerializedFields(c.GetType()))
		{
			if (!typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || (UnityEngine.Object)f.GetValue(c) != null) continue;
			object made = Fresh(f.FieldType, f.Name, c.transform, depth);
			if (made != null) f.SetValue(c, made);
		}
	}
	static object Fresh(Type type, string name, Transform parent, int depth)
	{
		if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
		{
			if (type.IsAbstract || type == typeof(Component) || type == typeof(MonoBehaviour) || type == typeof(Behaviour)) return null;
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			if (type == typeof(GameObject)) return go;
			Component made = go.GetComponent(type) ?? go.AddComponent(type);
			if (made is MonoBehaviour && type.Assembly != typeof(GameObject).Assembly && depth < 2) FillReferences(made, depth + 1);
			return made;
		}
		if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(2, 2) { name = name };
		if (type == typeof(Sprite)) { Sprite s = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f)); s.name = name; return s; }
		if (type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
		var o = (UnityEngine.Object)Activator.CreateInstance(type, true);
		o.name = name;
		return o;
	}

	static object Target(Type t, MemberInfo m)
	{
		bool isStatic = m is FieldInfo ? ((FieldInfo)m).IsStatic : m is PropertyInfo ? ((PropertyInfo)m).GetGetMethod(true).IsStatic : ((MethodInfo)m).IsStatic;
		return isStatic ? null : FindComponent(t.Name);
	}
	static void Set(string spec)
	{
		string[] kv = Split(spec, '=');
		int dot = kv[0].LastIndexOf('.');
		Type t = FindType(kv[0].Substring(0, dot));
		string member = kv[0].Substring(dot + 1);
		const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
		FieldInfo f = t.GetField(member, all);
		PropertyInfo p = f == null ? t.GetProperty(member, all) : null;
		if (f == null && p == null) throw new ArgumentException("no member " + kv[0]);
		object target = Target(t, (MemberInfo)f ?? p);
		Type type = f != null ? f.FieldType : p.PropertyType;
		Transform owner = target is Component ? ((Component)target).transform : null;
		object value = Convert(kv[1], type, member, owner);
		if (f != null) f.SetValue(target, value); else p.SetValue(target, value, null);
	}
	static object Convert(string s, Type type, string name, Transform owner)
	{
		if (type == typeof(string)) return s;
		if (type.IsEnum) return Enum.Parse(type, s, true);
		if (type == typeof(bool)) return bool.Parse(s);
		if (type.IsPrimitive) return System.Convert.ChangeType(double.Parse(s, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
		if (type == typeof(Vector2)) { float[] v = Floats(s); return new Vector2(v[0], v[1]); }
		if (type == typeof(Vector3)) { float[] v = Floats(s); return new Vector3(v[0], v[1], v[2]); }
		if (type == typeof(Vector4)) { float[] v = Floats(s); return new Vector4(v[0], v[1], v[2], v[3]); }
		if (type == typeof(Quaternion)) { float[] v = Floats(s); return new Quaternion(v[0], v[1], v[2], v[3]); }
		if (type == typeof(Color)) { float[] v = Floats(s); return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f); }
		Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
		if (element != null)
		{
			IList items;
			if (typeof(UnityEngine.Object).IsAssignableFrom(element))
			{
				int n = int.Parse(s);
				items = Enumerable.Range(0, n).Select(i => Fresh(element, name + i, owner, 0)).ToList();
			}
			else items = s.Split(';').Select(x => Convert(x, element, name, owner)).ToList();
			if (type.IsArray)
			{
				Array a = Array.CreateInstance(element, items.Count);
				items.CopyTo(a, 0);
				return a;
			}
			var list = (IList)Activator.CreateInstance(type);
			foreach (object o in items) list.Add(o);
			return list;
		}
		if (type == typeof(GameObject)) return GameObject.Find(s);
		if (typeof(Component).IsAssignableFrom(type)) { GameObject go = GameObject.Find(s); return go == null ? null : go.GetComponent(type); }
		throw new ArgumentException("cannot set a " + type.Name + " from the command line");
	}

	static void Call(string spec)
	{
		int eq = spec.IndexOf('=');
		string path = eq < 0 ? spec : spec.Substring(0, eq);
		string[] args = eq < 0 ? new string[0] : spec.Substring(eq + 1).Split(',');
		int dot = path.LastIndexOf('.');
		Type t = FindType(path.Substring(0, dot));
		string name = path.Substring(dot + 1);
		MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
			.FirstOrDefault(x => x.Name == name && x.GetParameters().Length >= args.Length && x.GetParameters().Skip(args.Length).All(p => p.IsOptional));
		if (m == null) throw new ArgumentException("no method " + path + " taking " + args.Length + " arguments");
		object target = Target(t, m);
		ParameterInfo[] ps = m.GetParameters();
		object[] values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType, p.Name, null) : p.DefaultValue).ToArray();
		object result;
		try { result = m.Invoke(target, values); }
		catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
		if (m.ReturnType != typeof(void) && !(result is IEnumerator)) Console.WriteLine("call: " + path + " = " + (result ?? "null"));
	}

	static PointerEventData Pointer(GameObject go)
	{
		return new PointerEventData(EventSystem.current) { position = new Vector2(Screen.width / 2f, Screen.height / 2f), pointerPress = go };
	}
	static void Click(GameObject go)
	{
		PointerEventData ev = Pointer(go);
		ExecuteEvents.Execute(go, ev, ExecuteEvents.pointerDownHandler);
		ExecuteEvents.Execute(go, ev, ExecuteEvents.pointerUpHandler);
		ExecuteEvents.Execute(go, ev, ExecuteEvents.pointerClickHandler);
	}
	static void Drag(GameObject go, float[] delta)
	{
		PointerEventData ev = Pointer(go);
		ExecuteEvents.Execute(go, ev, ExecuteEvents.pointerDownHandler);
		ExecuteEvents.Execute(go, ev, ExecuteEvents.beginDragHandler);
		ev.delta = new Vector2(delta[0], delta[1]);
		ev.position += ev.delta;
		ExecuteEvents.Execute(go, ev, ExecuteEvents.dragHandler);
		ExecuteEvents.Execute(go, ev, ExecuteEvents.endDragHandler);
		ExecuteEvents.Execute(go, ev, ExecuteEvents.pointerUpHandler);
	}

	static void Dump()
	{
		foreach (GameObject go in Engine.SceneObjects().Where(g => g.transform.parent == null)) Dump(go, "");
	}
	static void Dump(GameObject go, string parentPath)
	{
		string path = parentPath + "/" + go.name;
		var line = new List<string> { path, go.activeInHierarchy ? "active" : "inactive" };
		foreach (Component c in go.GetComponents<Component>())
		{
			if (c is Text) line.Add("Text=\"" + ((Text)c).text + "\"");
			else if (c is TMPro.TMP_Text) line.Add("TMP=\"" + ((TMPro.TMP_Text)c).text + "\"");
			else if (c is InputField) line.Add("InputField=\"" + ((InputField)c).text + "\"");
			else if (c is Image) { var im = (Image)c; line.Add("Image=" + (im.sprite == null ? "none" : im.sprite.name) + " fill=" + im.fillAmount.ToString(CultureInfo.InvariantCulture)); }
			else if (c is Slider) line.Add("Slider=" + ((Slider)c).value.ToString(CultureInfo.InvariantCulture));
		}
		Console.WriteLine(string.Join(" ", line.ToArray()));
		foreach (Transform child in go.transform) Dump(child.gameObject, path);
	}
}
