// The host: does Unity's part for the project's scripts — creates what a scene would hold, applies options, runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Shared static state lives across calls to Run: Run clears sceneContents, placed and
/// Resources.prefabs at its start, but never clears held, so a --release can end a press begun by
/// an earlier Run in the same process.
/// </summary>
public static class Host
{
	/// <summary>
	/// Maps a scene name to the component specs given by --in; the SceneLoaded hook set in Run
	/// looks the dictionary up when a load happens, not when the hook is set.
	/// </summary>
	static readonly Dictionary<string, string[]> sceneContents = new Dictionary<string, string[]>();
	// The project's components the command line and --in placed in the scene: a reference of their type points at them.
	static readonly List<Component> placed = new List<Component>();
	// Pointers pressed by --press, released by --release (in this run or a later one of the same app).
	static readonly Dictionary<GameObject, PointerEventData> held = new Dictionary<GameObject, PointerEventData>();

	/// <summary>
	/// Exit code 2 means an option failed with an ArgumentException, whose message goes to stderr;
	/// OnApplicationQuit is sent only when every option ran without throwing.
	/// </summary>
	public static int Main(string[] args)
	{
		try { Run(args); Engine.SendToAll("OnApplicationQuit", null); } // the app quits at the end, as Unity tells it
		catch (ArgumentException e) { Console.Error.WriteLine("host: " + e.Message); return 2; }
		return 0;
	}

	/// <summary>Applies the options in order (see README).</summary>
	public static void Run(params string[] args)
	{
		// Clearing here keeps components, scene lists and prefabs made by an earlier Run from
		// being found by this one.
		sceneContents.Clear();
		placed.Clear();
		Resources.prefabs.Clear();
		// Drone and web addresses go back to their defaults on every Run, so --drone and --web
		// from an earlier Run do not carry over.
		SetDrone("127.0.0.1");
		SetWeb("http://127.0.0.1:8000");
		// the phone: on no Wi-Fi network, no mobile data, not in flight mode (--ssid, --set com.pellato.wifimanager.WiFiManager.X=...)
		com.pellato.wifimanager.WiFiManager.Connected = com.pellato.wifimanager.WiFiManager.MobileData = com.pellato.wifimanager.WiFiManager.FlightMode = false;
		com.pellato.wifimanager.WiFiManager.Ssid = com.pellato.wifimanager.WiFiManager.Manufacturer = com.pellato.wifimanager.WiFiManager.Model = "";
		// Each spec listed for the loaded scene is created as if given to --add, so the scene
		// holds those components once it is loaded.
		Engine.SceneLoaded = name =>
		{
			string[] list;
			if (sceneContents.TryGetValue(name, out list)) foreach (string c in list) Create(c);
		};
		for (int i = 0; i < args.Length; i++)
		{
			string a = args[i];
			// next moves the shared loop index i forward, so an option consumes its own values and
			// the loop carries on after them; a missing value throws, which Main turns into exit
			// code 2.
			Func<string> next = () => { if (++i >= args.Length) throw new ArgumentException(a + " needs a value"); return args[i]; };
			switch (a)
			{
				case "--data": Application.SetPersistentDataPath(next()); break;
				case "--scene": SceneManager.SetActive(next()); break;
				case "--drone": SetDrone(next()); break;
				case "--web": SetWeb(next()); break;
				case "--ssid": com.pellato.wifimanager.WiFiManager.Ssid = next(); com.pellato.wifimanager.WiFiManager.Connected = true; break;
				// Split cuts at the first '=' only, so "key=a=b" stores "a=b" under "key".
				case "--pref": { string[] kv = Split(next(), '='); PlayerPrefs.SetString(kv[0], kv[1]); break; }
				case "--axis": { string[] kv = Split(next(), '='); Input.SetAxis(kv[0], Float(kv[1])); break; }
				// The key name is matched ignoring case; an unknown name makes Enum.Parse throw an
				// ArgumentException.
				case "--key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), next(), true)); break;
				case "--location": { float[] v = Floats(next()); Input.SetLocation(v[0], v[1]); break; }
				// --in takes two values: the scene name, then a comma-separated list of component
				// specs.
				case "--in": { string scene = next(); sceneContents[scene] = next().Split(','); break; }
				case "--add": Create(next()); break;
				case "--prefab": Create(next(), true); break;
				case "--set": Set(next()); break;
				// Each interaction option calls Engine.RunStarts before acting, while --release
				// does not.
				case "--call": Engine.RunStarts(); Call(next()); break;
				case "--click": Engine.RunStarts(); Click(Pressed(next())); break;
				case "--drag": { Engine.RunStarts(); GameObject go = Pressed(next()); Release(Press(go, Floats(next()))); break; }
				// The drag delta is optional: the next argument is consumed only if it looks like
				// numbers joined by a comma, such as "10,0" or "-5.5,3,4"; a single number or an
				// object path is left as the next option.
				case "--press": { Engine.RunStarts(); GameObject go = Pressed(next()); held[go] = Press(go, i + 1 < args.Length && Regex.IsMatch(args[i + 1], @"^-?[\d.]+,") ? Floats(next()) : null); break; }
				// Releasing an object that is not held does nothing and raises no error.
				case "--release": { GameObject go = Pressed(next()); PointerEventData ev; if (held.TryGetValue(go, out ev)) Release(ev); held.Remove(go); break; }
				case "--run": Engine.Run(Float(next())); break;
				case "--dump": Dump(); break;
				// The value goes through Show, so numbers print in the invariant culture and lists
				// print joined by ';'.
				case "--get": { string path = next(); Console.WriteLine("get: " + path + " = " + Show(Walk(path))); break; }
				case "--inactive": foreach (string path in next().Split(',')) Pressed(path).SetActive(false); break;
				// An argument that does not start with "--" is a component spec, handled as --add
				// would handle it.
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
		Pinger.internetAddress = new Uri(url).Host;
		InflightMapController.webConnectionCheckHost = new Uri(url).Host;
		OnlineMapsFindLocation.searchServer = url;
	}

	/// <summary>
	/// i &lt;= 0 rejects both a missing separator (-1) and an empty name (0).
	/// </summary>
	static string[] Split(string s, char c)
	{
		int i = s.IndexOf(c);
		if (i <= 0) throw new ArgumentException("expected NAME" + c + "VALUE: " + s);
		return new[] { s.Substring(0, i), s.Substring(i + 1) };
	}
	/// <summary>
	/// The invariant culture makes "0.5" parse the same under every system locale.
	/// </summary>
	static float Float(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
	static float[] Floats(string s) { return s.Split(',').Select(Float).ToArray(); }

	/// <summary>
	/// FindType and IsType search these assemblies in this order, so a project type shadows an
	/// engine or plugin type of the same name.
	/// </summary>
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
			// A full name is tried first, then a simple name; with several types of one simple
			// name, the first one GetTypes returns wins.
			Type t = asm.GetType(name) ?? asm.GetTypes().FirstOrDefault(x => x.Name == name);
			if (t != null) return t;
		}
		throw new ArgumentException("unknown type " + name);
	}
	static Component FindComponent(string typeName)
	{
		Type t = FindType(typeName);
		// Scene objects are searched before prefabs, and the first component of that type wins.
		Component c = Engine.SceneObjects().Concat(Resources.prefabs.Values).SelectMany(g => g.GetComponents(t)).FirstOrDefault();
		if (c == null) throw new ArgumentException("no " + typeName + " in the scene");
		return c;
	}

	/// <summary>A GameObject holding the component (A+B: both on one object), its serialized references filled as a scene would.</summary>
	public static void Create(string spec) { Create(spec, false); }
	/// <summary>As a prefab (--prefab): the root is not in the scene (no messages); Resources.Load and references by name find it; --add NAME puts an instance of it in the scene.</summary>
	static void Create(string spec, bool prefab)
	{
		GameObject held;
		// Once a prefab is registered under this exact spec, a plain --add makes a copy of it,
		// named exactly the spec, instead of building a new object.
		if (!prefab && Resources.prefabs.TryGetValue(spec, out held)) { UnityEngine.Object.Instantiate(held).name = spec; return; }
		// With no '=', eq is -1 and the whole spec is the list of names: "A+B" makes an object
		// named A; "Canvas/Panel=A+B" adds A and B to the object at Canvas/Panel.
		int eq = spec.IndexOf('=');
		string[] names = spec.Substring(eq + 1).Split('+');
		foreach (string n in names)
			if (!typeof(Component).IsAssignableFrom(FindType(n)) || FindType(n).IsAbstract) throw new ArgumentException(n + " is not a component");
		var go = eq < 0 ? (prefab ? NewPrefab(names[0]).gameObject : new GameObject(names[0])) : At(spec.Substring(0, eq), prefab);
		// The object stays inactive while components are added and references filled, so its
		// activation comes only after every field is set.
		go.SetActive(false);
		List<Component> added = names.Select(n => go.AddComponent(FindType(n))).ToList();
		// Only project MonoBehaviours made for the scene are recorded; engine components and
		// prefab components are never offered to FillReferences.
		if (!prefab) placed.AddRange(added.Where(c => c is MonoBehaviour && c.GetType().Assembly != typeof(GameObject).Assembly));
		foreach (Component c in added) FillReferences(c, 0);
		go.SetActive(true);
	}
	/// <summary>PATH=A+B: the object at that slash path from a root object (made, with its missing parents, when absent).</summary>
	static GameObject At(string path, bool prefab = false)
	{
		Transform t = null;
		foreach (string n in path.Split('/'))
		{
			// The first part is looked up among root objects of the scene and of the prefabs;
			// every later part is a child of the one before it.
			Transform c = t != null ? t.Find(n) : Engine.SceneObjects().Concat(Resources.prefabs.Values).Where(g => g.transform.parent == null && g.name == n).Select(g => g.transform).FirstOrDefault();
			// For a prefab, a missing root becomes a new registered prefab; a missing child or
			// scene root becomes a new object.
			if (c == null && prefab && t == null) c = NewPrefab(n);
			if (c == null) { c = new GameObject(n).transform; c.SetParent(t, false); }
			t = c;
		}
		return t.gameObject;
	}
	static Transform NewPrefab(string name)
	{
		// Registering under the name lets Resources.Load, name lookups and a later --add NAME find
		// this prefab.
		var go = (GameObject)Resources.Load(name, typeof(GameObject));
		Resources.prefabs[name] = go;
		return go.transform;
	}
	/// <summary>
	/// Only serialized UnityEngine.Object fields still null are filled; the candidates are tried in
	/// order: another component on the same object, then a placed project component, then a freshly
	/// made object.
	/// </summary>
	static void FillReferences(Component c, int depth)
	{
		foreach (FieldInfo f in Engine.SerializedFields(c.GetType()))
		{
			if (!typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || (UnityEngine.Object)f.GetValue(c) != null) continue;
			// a component of that type on the same object is the one referred to (a prefab's Control and its Rigidbody)
			object made = typeof(Component).IsAssignableFrom(f.FieldType) && !typeof(Transform).IsAssignableFrom(f.FieldType) ? c.GetComponents(f.FieldType).FirstOrDefault(x => x != c) : null;
			// a project component placed in the scene (MainMenuController's StreamingGps17MainMenuController) is the one referred to
			if (made == null && f.FieldType.Assembly != typeof(GameObject).Assembly) made = placed.FirstOrDefault(x => x != null && x != c && f.FieldType.IsInstanceOfType(x));
			if (made == null) made = Fresh(f.FieldType, f.Name, c.transform, depth);
			if (made != null) f.SetValue(c, made);
		}
	}
	/// <summary>
	/// Depth bounds the recursion: a component filled at depth 0 makes fresh project components
	/// that are filled at depth 1 and 2, while those made at depth 2 keep null fields, so
	/// components that refer to each other cannot recurse endlessly.
	/// </summary>
	static object Fresh(Type type, string name, Transform parent, int depth)
	{
		if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
		{
			// Abstract or too-general component types cannot be added, so the field stays null.
			if (type.IsAbstract || type == typeof(Component) || type == typeof(MonoBehaviour) || type == typeof(Behaviour)) return null;
			// An existing child named like the field is reused, so a second field with that name
			// shares one object instead of making a twin; with no parent the object becomes a
			// root.
			Transform held = parent != null ? parent.Find(name) : null;
			var go = held != null ? held.gameObject : new GameObject(name);
			go.transform.SetParent(parent, false);
			if (type == typeof(GameObject)) return go;
			// A reused child that already holds the type is not given a second component.
			Component made = go.GetComponent(type) ?? go.AddComponent(type);
			if (made is MonoBehaviour && type.Assembly != typeof(GameObject).Assembly && depth < 2) FillReferences(made, depth + 1);
			return made;
		}
		// Textures and sprites are made 2x2 and named after the field.
		if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(2, 2) { name = name };
		if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
		if (type == typeof(Sprite)) { Sprite s = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f)); s.name = name; return s; }
		// Other types need a parameterless constructor, public or not; without one the field stays
		// null.
		if (type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
		var o = (UnityEngine.Object)Activator.CreateInstance(type, true);
		o.name = name;
		return o;
	}

	static object Target(Type t, MemberInfo m)
	{
		// A property counts as static by its getter.
		bool isStatic = m is FieldInfo ? ((FieldInfo)m).IsStatic : m is PropertyInfo ? ((PropertyInfo)m).GetGetMethod(true).IsStatic : ((MethodInfo)m).IsStatic;
		// Instance members act on the first component of that type found by FindComponent.
		return isStatic ? null : FindComponent(t.Name);
	}
	/// <summary>
	/// A key is routed three ways: one with '[' or a dotted member chain, like "Type.a.b", goes to
	/// Walk; "Type.member" is set directly; "Name.member", where Name is not a type, goes to SetOn.
	/// </summary>
	static void Set(string spec)
	{
		string[] kv = Split(spec, '=');
		int dot = kv[0].LastIndexOf('.');
		if (kv[0].IndexOf('[') >= 0 || (kv[0].IndexOf('.') < dot && !IsType(kv[0].Substring(0, dot)))) { Walk(kv[0], kv[1]); return; }
		if (!IsType(kv[0].Substring(0, dot))) { SetOn(kv[0].Substring(0, dot), kv[0].Substring(dot + 1), kv[1]); return; }
		Type t = FindType(kv[0].Substring(0, dot));
		string member = kv[0].Substring(dot + 1);
		const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
		FieldInfo f = t.GetField(member, all);
		PropertyInfo p = f == null ? t.GetProperty(member, all) : null;
		if (f == null && p == null) throw new ArgumentException("no member " + kv[0]);
		object target = Target(t, (MemberInfo)f ?? p);
		Type type = f != null ? f.FieldType : p.PropertyType;
		// The owner's transform lets Convert parent fresh array elements under the target's
		// object.
		Transform owner = target is Component ? ((Component)target).transform : null;
		object value = Convert(kv[1], type, member, owner);
		if (f != null) f.SetValue(target, value); else p.SetValue(target, value, null);
	}
	/// <summary>The object a click goes to: the first holding that component, or else the object of that name or slash path.</summary>
	static GameObject Pressed(string name)
	{
		// A type name takes precedence over an object of the same name.
		if (IsType(name)) return FindComponent(name).gameObject;
		GameObject go = GameObject.Find(name);
		if (go == null) throw new ArgumentException("no " + name + " in the scene");
		return go;
	}
	/// <summary>NAME.member=VALUE: the first component of the object of that name or slash path (scene or prefab) having that member.</summary>
	static void SetOn(string path, string member, string text)
	{
		var go = (GameObject)Named(path, typeof(GameObject));
		// activeSelf is handled first because it belongs to the GameObject rather than to a
		// component; with no object found, the loop is empty and the throw below reports it.
		if (go != null && member == "activeSelf") { go.SetActive(bool.Parse(text)); return; }
		const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
		// The first component, in GetComponents order, that has the member gets the value; later
		// ones are left alone.
		foreach (Component c in go == null ? new Component[0] : go.GetComponents<Component>())
		{
			FieldInfo f = c.GetType().GetField(member, all);
			PropertyInfo p = f == null ? c.GetType().GetProperty(member, all) : null;
			if (f == null && p == null) continue;
			object value = Convert(text, f != null ? f.FieldType : p.PropertyType, member, c.transform);
			if (f != null) f.SetValue(c, value); else p.SetValue(c, value, null);
			return;
		}
		throw new ArgumentException("no type or object " + path + " with " + member);
	}
	/// <summary>The first object of that name or slash path (/PATH: from a root; active scene objects first, then the rest, then prefabs) that is or holds the type.</summary>
	static UnityEngine.Object Named(string path, Type type)
	{
		// Parts are matched from the leaf up: "Panel/Button" matches any Button whose parent is
		// Panel, and "/Panel/Button" also requires Panel to have no parent.
		string[] parts = path.Trim('/').Split('/');
		// OrderBy is stable, so active objects keep their scene order and come before inactive
		// ones.
		foreach (GameObject g in Engine.SceneObjects().OrderBy(x => !x.activeInHierarchy).Concat(Resources.prefabs.Values))
		{
			Transform t = g.transform;
			int i = parts.Length - 1;
			while (i >= 0 && t != null && t.name == parts[i]) { t = t.parent; i--; }
			if (i >= 0 || (path.StartsWith("/") && t != null)) continue;
			// An object that matches by path but lacks the type is skipped, and the search goes
			// on.
			UnityEngine.Object o = type == typeof(GameObject) ? (UnityEngine.Object)g : g.GetComponent(type);
			if (o != null) return o;
		}
		return null;
	}
	static bool IsType(string name) { return Assemblies().Any(asm => asm.GetType(name) != null || asm.GetTypes().Any(x => x.Name == name)); }
	/// <summary>Type.member.member..., Type.array[i].member...: walks from a static member or one of the first component of that type
	/// through what each member holds; returns what the last one holds, or sets it to TEXT when given.</summary>
	static object Walk(string path, string text = null)
	{
		// Brackets become their own parts: "T.items[2].x" splits into T, items, [2], x.
		string[] parts = path.Replace("[", ".[").Split('.');
		Type t = FindType(parts[0]);
		object target = null;
		// Writing a field of a struct changes a boxed copy, so each set also stores that copy back
		// through the setter one level up: for T.pos.x, x is set on the copy of pos, then the copy
		// goes back into T.pos.
		Action<object> up = null; // stores what the previous member holds back into its owner (a struct is a copy)
		for (int i = 1; i < parts.Length; i++)
		{
			string name = parts[i];
			Type type;
			object current, owner;
			Action<object> set;
			if (name.StartsWith("["))
			{
				var list = (IList)target;
				int n = int.Parse(name.Trim('[', ']'));
				// The previous member must hold an array or a List; the element type comes from
				// the array or from the first generic argument.
				type = list.GetType().IsArray ? list.GetType().GetElementType() : list.GetType().GetGenericArguments()[0];
				current = list[n];
				owner = null;
				set = v => list[n] = v;
			}
			else
			{
				const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
				// Only the first member is looked up on the named type and resolved through
				// Target; later members use the runtime type of what the previous one holds.
				Type on = i == 1 ? t : target.GetType();
				FieldInfo f = on.GetField(name, all);
				PropertyInfo p = f == null ? on.GetProperty(name, all) : null;
				if (f == null && p == null) throw new ArgumentException("no member " + name + " in " + path);
				object o = owner = i == 1 ? Target(t, (MemberInfo)f ?? p) : target;
				type = f != null ? f.FieldType : p.PropertyType;
				current = f != null ? f.GetValue(o) : p.GetValue(o, null);
				Action<object> back = up;
				set = v => { if (f != null) f.SetValue(o, v); else p.SetValue(o, v, null); if (back != null && o is ValueType) back(o); };
			}
			// Only the last part is written; the parts before it are only read.
			if (text != null && i == parts.Length - 1) set(Convert(text, type, name, owner is Component ? ((Component)owner).transform : null));
			target = current;
			up = set;
		}
		// When setting, the value returned is the one read before the write.
		return target;
	}
	static object Convert(string s, Type type, string name, Transform owner)
	{
		if (type == typeof(string)) return s;
		if (type.IsEnum) return Enum.Parse(type, s, true);
		if (type == typeof(bool)) return bool.Parse(s);
		// Primitives go through double: "3" becomes int 3, and "3.7" is rounded to 4 by
		// Convert.ChangeType.
		if (type.IsPrimitive) return System.Convert.ChangeType(double.Parse(s, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
		if (type == typeof(Vector2)) { float[] v = Floats(s); return new Vector2(v[0], v[1]); }
		if (type == typeof(Vector3)) { float[] v = Floats(s); return new Vector3(v[0], v[1], v[2]); }
		if (type == typeof(Vector4)) { float[] v = Floats(s); return new Vector4(v[0], v[1], v[2], v[3]); }
		if (type == typeof(Quaternion)) { float[] v = Floats(s); return new Quaternion(v[0], v[1], v[2], v[3]); }
		// Alpha defaults to 1, so "1,0,0" gives opaque red.
		if (type == typeof(Color)) { float[] v = Floats(s); return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f); }
		// Keys are separated by ';'; each is "time,value" or "time,value,inTangent,outTangent",
		// and three numbers are read as time and value only.
		if (type == typeof(AnimationCurve)) return new AnimationCurve(s.Split(';').Select(k => { float[] v = Floats(k); return v.Length > 3 ? new Keyframe(v[0], v[1], v[2], v[3]) : new Keyframe(v[0], v[1]); }).ToArray());
		Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
		if (element != null)
		{
			IList items;
			int n;
			// For object elements an integer gives that many fresh objects named after the member:
			// "icons" with "3" gives icons0, icons1 and icons2; any other text is split on ';' and
			// each item converted in turn.
			if (typeof(UnityEngine.Object).IsAssignableFrom(element) && int.TryParse(s, out n))
			{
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
		// Objects and components are found by name or path through Named; when none matches, null
		// is stored.
		if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) return Named(s, type);
		// Serializable classes are read from JSON with JsonUtility.
		if (type.IsClass && type.IsSerializable) return JsonUtility.FromJson(s, type);
		throw new ArgumentException("cannot set a " + type.Name + " from the command line");
	}

	static void Call(string spec)
	{
		int eq = spec.IndexOf('=');
		string path = eq < 0 ? spec : spec.Substring(0, eq);
		// Text after '=' that starts with '{' stays one argument, so commas inside a JSON object
		// are not split.
		string[] args = eq < 0 ? new string[0] : spec.Substring(eq + 1).StartsWith("{") ? new[] { spec.Substring(eq + 1) } : spec.Substring(eq + 1).Split(',');
		int dot = path.LastIndexOf('.');
		string owner = path.Substring(0, dot);
		// When the part before the method is not a type, Walk reads the member it names, and the
		// method is called on the value it holds.
		object holder = IsType(owner) ? null : Walk(owner); // Type.member.Method: a method of what that member holds
		Type t = holder != null ? holder.GetType() : FindType(owner);
		string name = path.Substring(dot + 1);
		MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
			.FirstOrDefault(x => x.Name == name && x.GetParameters().Length >= args.Length && x.GetParameters().Skip(args.Length).All(p => p.IsOptional));
		if (m == null) throw new ArgumentException("no method " + path + " taking " + args.Length + " arguments");
		object target = holder ?? Target(t, m);
		ParameterInfo[] ps = m.GetParameters();
		// Parameters with no argument take their declared defaults.
		object[] values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType, p.Name, null) : p.DefaultValue).ToArray();
		object result;
		try { result = m.Invoke(target, values); }
		catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
		// Results of void methods and IEnumerator results are not printed.
		if (m.ReturnType != typeof(void) && !(result is IEnumerator)) Console.WriteLine("call: " + path + " = " + (result ?? "null"));
	}

	static PointerEventData Pointer(GameObject go)
	{
		// Every pointer starts at the centre of the screen, and the mouse position is moved there
		// to match.
		Input.mousePosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
		return new PointerEventData(EventSystem.current) { position = Input.mousePosition, pointerPress = go };
	}
	static void Click(GameObject go)
	{
		PointerEventData ev = Press(go, null);
		Release(ev);
		// The click event is sent after pointer up.
		ExecuteEvents.Execute(go, ev, ExecuteEvents.pointerClickHandler);
	}
	/// <summary>Pointer down on the object, then (DX,DY[,N]) a drag by DX,DY in N drag events; the pointer stays down.</summary>
	static PointerEventData Press(GameObject go, float[] delta)
	{
		PointerEventData ev = Pointer(go);
		ExecuteEvents.Execute(go, ev, ExecuteEvents.pointerDownHandler);
		if (delta == null) return ev;
		ev.dragging = true;
		ExecuteEvents.Execute(go, ev, ExecuteEvents.beginDragHandler);
		// The cast truncates N; "100,0,4" gives a delta of (25,0) sent four times, ending 100
		// pixels right of centre.
		int steps = delta.Length > 2 ? (int)delta[2] : 1; // DX,DY,N: the move comes as N drag events
		ev.delta = new Vector2(delta[0], delta[1]) / steps;
		for (int i = 0; i < steps; i++)
		{
			ev.position += ev.delta;
			Input.mousePosition = ev.position;
			ExecuteEvents.Execute(go, ev, ExecuteEvents.dragHandler);
		}
		return ev;
	}
	static void Release(PointerEventData ev)
	{
		// End drag is sent only after a drag and comes before pointer up.
		if (ev.dragging) ExecuteEvents.Execute(ev.pointerPress, ev, ExecuteEvents.endDragHandler);
		ExecuteEvents.Execute(ev.pointerPress, ev, ExecuteEvents.pointerUpHandler);
		Input.ReleaseMouse();
	}

	static string Show(object v)
	{
		// Strings are excluded because they are enumerable; other collections print joined by ';',
		// the separator Convert splits lists on, so a printed list of numbers can be passed back
		// to --set.
		if (v is IEnumerable && !(v is string)) return string.Join(";", ((IEnumerable)v).Cast<object>().Select(Show).ToArray());
		// Formattable values use the invariant culture, so 0.5 prints as "0.5" in every locale.
		return v is IFormattable ? ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture) : v == null ? "null" : v.ToString();
	}

	static void Dump()
	{
		// Only root objects start a walk; Dump(go, path) reaches the rest through their children.
		foreach (GameObject go in Engine.SceneObjects().Where(g => g.transform.parent == null)) Dump(go, "");
		foreach (string shown in GUI.shown) Console.WriteLine("gui " + shown);
	}
	static void Dump(GameObject go, string parentPath)
	{
		// Paths print as "/Root/Child", the rooted form that Named accepts.
		string path = parentPath + "/" + go.name;
		var line = new List<string> { path, go.activeInHierarchy ? "active" : "inactive" };
		foreach (Component c in go.GetComponents<Component>())
		{
			if (c is Text) line.Add("Text=\"" + ((Text)c).text + "\"");
			else if (c is TMPro.TMP_Text) line.Add("TMP=\"" + ((TMPro.TMP_Text)c).text + "\"");
			else if (c is InputField) line.Add("InputField=\"" + ((InputField)c).text + "\"");
			else if (c is Image) { var im = (Image)c; line.Add("Image=" + (im.sprite == null ? "none" : im.sprite.name) + " fill=" + im.fillAmount.ToString(CultureInfo.InvariantCulture)); }
			else if (c is Slider) line.Add("Slider=" + ((Slider)c).value.ToString(CultureInfo.InvariantCulture));
			else if (c is RawImage) line.Add("RawImage=" + (((RawImage)c).texture == null ? "none" : ((RawImage)c).texture.name));
			else if (c is CanvasGroup) line.Add("CanvasGroup=" + ((CanvasGroup)c).alpha.ToString(CultureInfo.InvariantCulture));
			else if (c is Animator) line.Add("Animator=" + typeof(Animator).GetField("currentState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c));
		}
		Console.WriteLine(string.Join(" ", line.ToArray()));
		// Children are dumped depth first, right after their parent's line.
		foreach (Transform child in go.transform) Dump(child.gameObject, path);
	}
}
