// Stand-in for Unity's player loop: object registry, messages, frames, coroutines, Invoke, Destroy, scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<KeyValuePair<Action, float>> timed = new List<KeyValuePair<Action, float>>();
		static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
		static string pendingScene;
		static AsyncOperation pendingOp;
		static float fixedAccumulator;

		/// <summary>Called after a scene is loaded, with its name: the host creates what that scene holds.</summary>
		public static Action<string> SceneLoaded;

		class InvokeEntry { public MonoBehaviour owner; public string name; public float time, rate; }

		internal static void Register(GameObject go) { lock (objects) objects.Add(go); }
		public static GameObject[] SceneObjects()
		{
			lock (objects) { objects.RemoveAll(o => o.destroyed); return objects.ToArray(); }
		}

		// ---- lifecycle -----------------------------------------------------------------------
		internal static void ComponentAdded(Component c)
		{
			if (c.gameObject.activeInHierarchy && c is MonoBehaviour) Activate((MonoBehaviour)c);
		}
		static void Activate(MonoBehaviour b)
		{
			if (b.destroyed) return;
			if (!b.awoken) { b.awoken = true; CallMessage(b, "Awake", null, false); }
			if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) CallMessage(b, "OnEnable", null, false);
		}
		internal static void HierarchyActiveChanged(GameObject go, bool now)
		{
			var list = new List<GameObject>();
			CollectChanged(go, list, true);
			foreach (GameObject g in list)
				foreach (Component c in g.components.ToArray())
				{
					var b = c as MonoBehaviour;
					if (b == null || b.destroyed) continue;
					if (now) Activate(b);
					else
					{
						if (b.enabled && b.awoken) CallMessage(b, "OnDisable", null, false);
						StopCoroutines(b, x => true);
					}
				}
		}
		static void CollectChanged(GameObject g, List<GameObject> list, bool top)
		{
			if (!top && !g.active) return;
			list.Add(g);
			foreach (Transform t in g.transform.children.ToArray()) CollectChanged(t.gameObject, list, false);
		}
		internal static void EnabledChanged(Behaviour b, bool value)
		{
			var m = b as MonoBehaviour;
			if (m == null) return;
			if (value) Activate(m);
			else if (m.awoken) CallMessage(m, "OnDisable", null, false);
		}

		// ---- serialized defaults ---------------------------------------------------------------
		public static void ApplySerializedDefaults(object target) { ApplySerializedDefaults(target, 0); }
		static void ApplySerializedDefaults(object target, int depth)
		{
			// Nesting of filled-in defaults stops past depth 6 here, where Unity's serializer
			// stops at a depth limit of 10.
			if (depth > 6) return;
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				if (f.GetValue(target) != null) continue;
				object value = DefaultFor(f.FieldType, depth);
				if (value != null) f.SetValue(target, value);
			}
		}
		public static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object) && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
				}
		}
		static object DefaultFor(Type type, int depth)
		{
			if (type == typeof(string)) return "";
			if (type.IsArray) return type.GetArrayRank() == 1 ? Array.CreateInstance(type.GetElementType(), 0) : null;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
			if (type.IsClass && !type.IsAbstract && type.IsSerializable && !typeof(Object).IsAssignableFrom(type)
				&& !typeof(Delegate).IsAssignableFrom(type) && !type.IsGenericTypeDefinition && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object o = Activator.CreateInstance(type, true);
				ApplySerializedDefaults(o, depth + 1);
				return o;
			}
			return null;
		}

		// ---- messages ------------------------------------------------------------------------
		static MethodInfo FindMethod(Type type, string name, bool anyParams)
		{
			string key = type.FullName + "::" + name + anyParams;
			MethodInfo found;
			lock (methodCache)
			{
				if (methodCache.TryGetValue(key, out found)) return found;
				for (Type t = type; t != null && found == null; t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && !m.IsGenericMethodDefinition && (anyParams || m.GetParameters().Length <= 1))
						{
							if (found == null || m.GetParameters().Length > found.GetParameters().Length) found = m;
						}
				methodCache[key] = found;
			}
			return found;
		}
		internal static bool CallMessage(Component c, string name, object arg, bool sendMessage)
		{
			MethodInfo m = FindMethod(c.GetType(), name, false);
			if (m == null) return false;
			Invoke(c, m, arg);
			return true;
		}
		static object Invoke(object target, MethodInfo m, object arg)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return null;
		}
		internal static object CallMethod(MonoBehaviour b, string name, object arg)
		{
			MethodInfo m = FindMethod(b.GetType(), name, false);
			if (m == null) { Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + name + " couldn't be called."); return null; }
			return Invoke(b, m, arg);
		}
		static void Broadcast(string name)
		{
			foreach (GameObject go in SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
				{
					var b = c as MonoBehaviour;
					if (b == null || b.destroyed || !b.enabled || !b.started || !go.activeInHierarchy) continue;
					CallMessage(b, name, null, false);
				}
			}
		}
		/// <summary>Sends a message to every MonoBehaviour in the scene (OnApplicationPause, OnApplicationQuit ...).</summary>
		public static void SendToAll(string name, object arg)
		{
			foreach (GameObject go in SceneObjects())
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour && !c.destroyed) CallMessage(c, name, arg, false);
		}
		/// <summary>Calls Start on what has not started yet (input and calls arrive in a frame, after Start).</summary>
		public static void RunStarts()
		{
			foreach (GameObject go in SceneObjects())
				foreach (Component c in go.components.ToArray())
				{
					var b = c as MonoBehaviour;
					if (b == null || b.started || b.destroyed || !b.awoken || !b.enabled || !go.activeInHierarchy) continue;
					b.started = true;
					CallMessage(b, "Start", null, false);
				}
		}

		// ---- frames --------------------------------------------------------------------------
		/// <summary>Runs one frame of dt seconds.</summary>
		public static void Step(float dt)
		{
			Time.BeginFrame(dt);
			RunStarts();
			fixedAccumulator += Time.deltaTime;
			for (int i = 0; fixedAccumulator >= Time.fixedDeltaTime && i < 10; i++)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.inFixedTimeStep = true;
				Broadcast("FixedUpdate");
				Physics.Simulate(Time.fixedDeltaTime);
				Time.inFixedTimeStep = false;
			}
			// At most ten fixed steps run per frame, and a backlog still above one step is
			// dropped; Unity limits catch-up through Time.maximumDeltaTime instead.
			if (fixedAccumulator > Time.fixedDeltaTime) fixedAccumulator = 0f;
			RunStarts();
			Broadcast("Update");
			RunCoroutines(0);
			RunInvokes();
			Broadcast("LateUpdate");
			RunDestroys();                  // Unity destroys before rendering, so before the end of the frame
			// WaitForEndOfFrame coroutines resume here, before OnGUI runs; in Unity they resume at
			// the true end of the frame, after OnGUI and rendering.
			RunCoroutines(1);
			GUI.BeginPass();
			Broadcast("OnGUI");
			GUI.EndPass();
			RunDestroys();
			RunSceneLoads();
		}
		/// <summary>Runs frames at about 60 per second for the given real seconds.</summary>
		public static void Run(float seconds)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			double last = 0;
			while (clock.Elapsed.TotalSeconds < seconds)
			{
				double now = clock.Elapsed.TotalSeconds;
				Step((float)Math.Max(now - last, 0.001));
				last = now;
				double wait = 1.0 / 60 - (clock.Elapsed.TotalSeconds - now);
				if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
		}

		// ---- coroutines ----------------------------------------------------------------------
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, root = routine, methodName = methodName };
			co.stack.Push(routine);
			lock (coroutines) coroutines.Add(co);
			Advance(co);
			return co;
		}
		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			lock (coroutines)
				foreach (Coroutine c in coroutines.Where(c => c.owner == (object)owner && match(c)).ToList()) { c.done = true; coroutines.Remove(c); }
		}
		static void Advance(Coroutine co)
		{
			co.lastFrame = Time.frameCount;
			co.wait = null;
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); co.done = true; break; }
				if (co.done) break;
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) co.done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator && !(y is CustomYieldInstruction)) { co.stack.Push((IEnumerator)y); continue; }
				co.wait = y;
				if (y is WaitForSeconds) co.until = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
			lock (coroutines) coroutines.Remove(co);
		}
		static bool Ready(Coroutine co, int ph)
		{
			object w = co.wait;
			if (w is WaitForEndOfFrame) return ph == 1;
			if (ph == 1) return false;
			if (co.lastFrame == Time.frameCount) return false;
			if (w == null) return true;
			if (w is WaitForSeconds) return Time.time >= co.until;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}
		static void RunCoroutines(int ph)
		{
			Coroutine[] list;
			lock (coroutines) list = coroutines.ToArray();
			foreach (Coroutine co in list)
			{
				if (co.done) continue;
				if (co.owner.destroyed) { lock (coroutines) coroutines.Remove(co); continue; }
				if (Ready(co, ph)) Advance(co);
			}
		}

		// ---- Invoke --------------------------------------------------------------------------
		internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
		{
			invokes.Add(new InvokeEntry { owner = owner, name = name, time = Time.time + time, rate = rate });
		}
		internal static void CancelInvoke(MonoBehaviour owner, string name)
		{
			invokes.RemoveAll(i => i.owner == (object)owner && (name == null || i.name == name));
		}
		/// <summary>Runs the action in the frame TIME seconds from now, with the invokes (animation events).</summary>
		internal static void At(float time, Action action) { timed.Add(new KeyValuePair<Action, float>(action, Time.time + time)); }
		static void RunInvokes()
		{
			foreach (var e in timed.ToArray())
				if (Time.time >= e.Value) { timed.Remove(e); e.Key(); }
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (!invokes.Contains(e) || Time.time < e.time) continue;
				if (e.owner.destroyed) { invokes.Remove(e); continue; }
				if (e.rate > 0f) e.time += e.rate; else invokes.Remove(e);
				CallMethod(e.owner, e.name, null);
			}
		}

		// ---- destroy -------------------------------------------------------------------------
		internal static void QueueDestroy(Object obj, float t) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		static void RunDestroys()
		{
			foreach (var e in destroyQueue.ToArray())
				if (Time.time >= e.Value) { destroyQueue.Remove(e); DestroyNow(e.Key); }
		}
		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			var go = obj as GameObject;
			if (go != null)
			{
				bool wasActive = go.activeInHierarchy;
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray().Reverse())
					if (!(c is Transform)) DestroyComponent(c, wasActive);
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				go.transform.destroyed = true;
				go.destroyed = true;
				return;
			}
			var comp = obj as Component;
			if (comp != null)
			{
				if (comp is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
				DestroyComponent(comp, comp.gameObject.activeInHierarchy);
				return;
			}
			obj.destroyed = true;
		}
		static void DestroyComponent(Component c, bool wasActive)
		{
			var b = c as MonoBehaviour;
			if (b != null && b.awoken)
			{
				if (wasActive && b.enabled) CallMessage(b, "OnDisable", null, false);
				CallMessage(b, "OnDestroy", null, false);
			}
			if (b != null) { StopCoroutines(b, x => true); CancelInvoke(b, null); }
			c.destroyed = true;
			c.gameObject.components.Remove(c);
		}

		// ---- scenes --------------------------------------------------------------------------
		internal static void RequestScene(string name, AsyncOperation op)
		{
			pendingScene = name;
			pendingOp = op;
		}
		static void RunSceneLoads()
		{
			if (pendingScene == null) return;
			if (pendingOp != null && !pendingOp.allowSceneActivation) { pendingOp.progressValue = 0.9f; return; }
			string name = pendingScene;
			AsyncOperation op = pendingOp;
			pendingScene = null;
			pendingOp = null;
			LoadSceneNow(name);
			if (op != null) op.Complete();
		}
		/// <summary>Destroys what is not kept across loads, sets the active scene and lets the host fill it.</summary>
		public static void LoadSceneNow(string name)
		{
			foreach (GameObject go in SceneObjects())
				if (go.transform.parent == null && !go.dontDestroy) DestroyNow(go);
			SceneManagement.SceneManager.SetActive(name);
			Console.WriteLine("scene: " + name);
			if (SceneLoaded != null) SceneLoaded(name);
			SceneManagement.SceneManager.RaiseLoaded(name);
		}

		// ---- Instantiate ---------------------------------------------------------------------
		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (src == null) return original.CloneAsset();
			var map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(src, map);
			copy.name = src.name + "(Clone)";
			copy.active = false;
			if (parent != null) copy.transform.SetParent(parent, worldStays);
			if (pos.HasValue) copy.transform.position = pos.Value;
			if (rot.HasValue) copy.transform.rotation = rot.Value;
			foreach (var pair in map)
			{
				var from = pair.Key as Component;
				if (from == null || from is Transform) continue;
				CopyFields(from, (Component)pair.Value, map);
			}
			copy.SetActive(src.activeSelf);
			Object result;
			return map.TryGetValue(original, out result) ? result : copy;
		}
		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, false) { tag = src.tag, layer = src.layer };
			go.active = src.active;
			map[src] = go;
			map[src.transform] = go.transform;
			Transform t = go.transform, s = src.transform;
			t.localPosition = s.localPosition; t.localRotation = s.localRotation; t.localScale = s.localScale;
			var rs = (RectTransform)s; var rt = (RectTransform)t;
			rt.sizeDelta = rs.sizeDelta; rt.pivot = rs.pivot;
			foreach (Component c in src.components)
			{
				if (c is Transform) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.gameObject = go;
				go.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in s.children)
			{
				GameObject cc = CloneTree(child.gameObject, map);
				cc.transform.SetParent(go.transform, false);
			}
			return go;
		}
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour) ((Behaviour)to).enabled = ((Behaviour)from).enabled;
			// Every instance field is copied, private and non-serialized ones included, while
			// Unity's Instantiate copies only serialized fields and leaves the others at their
			// initial values.
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(from);
					Object mapped;
					if (v is Object && map.TryGetValue((Object)v, out mapped)) v = mapped;
					else if (v is Events.UnityEventBase) v = Activator.CreateInstance(v.GetType(), true);
					else if (v is Array && typeof(Object).IsAssignableFrom(v.GetType().GetElementType()))
					{
						var a = (Array)((Array)v).Clone();
						for (int i = 0; i < a.Length; i++)
						{
							var e = a.GetValue(i) as Object;
							if (e != null && map.TryGetValue(e, out mapped)) a.SetValue(mapped, i);
						}
						v = a;
					}
					// Other class-typed values, such as lists or serializable objects, are
					// assigned by reference, so the clone and the original share them; Unity gives
					// the clone its own copy of serialized data and remaps references inside lists
					// too.
					f.SetValue(to, v);
				}
		}

		// ---- reset (tests) -------------------------------------------------------------------
		/// <summary>Destroys everything and clears the loop, as a fresh start of the player.</summary>
		public static void Reset()
		{
			foreach (GameObject go in SceneObjects()) if (go.transform.parent == null) DestroyNow(go);
			lock (objects) objects.Clear();
			lock (coroutines) coroutines.Clear();
			invokes.Clear();
			timed.Clear();
			destroyQueue.Clear();
			pendingScene = null;
			pendingOp = null;
			SceneLoaded = null;
			fixedAccumulator = 0f;
			GUI.Reset();
			Time.ResetClock();
		}
	}
}
