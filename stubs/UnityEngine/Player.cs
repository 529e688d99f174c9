// Stand-in for the Unity player loop (not a Unity API): the frame driver that the host and the tests use.
// It registers and loads scenes, clones and destroys objects, runs Awake/Start/Update and coroutines, one frame a Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Player
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static List<Action> later = new List<Action>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
		static int frame;

		/// <summary>Exceptions thrown by game code during lifecycle calls and coroutines, logged as Unity does.</summary>
		public static readonly List<Exception> errors = new List<Exception>();
		public static IEnumerable<GameObject> Objects { get { return objects.Where(o => o); } }

		public static void Reset()
		{
			foreach (GameObject go in objects) MarkDestroyed(go);
			objects.Clear(); coroutines.Clear(); later.Clear(); pendingDestroy.Clear(); scenes.Clear(); errors.Clear();
			Time.time = 0; Time.frameCount = 0; frame = 0;
			Input.SetFrame(null, null);
		}

		/// <summary>For the service stand-ins: runs an answer at the start of the next frame, never at once.</summary>
		public static void Later(Action answer) { later.Add(answer); }

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		public static void LoadScene(string name)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build)) throw new ArgumentException("Scene not registered: " + name);
			build();
		}

		/// <summary>Runs one frame: input, Start, Update, coroutines, then the deferred destroys.</summary>
		public static void Step(float deltaTime, Touch[] touches = null, KeyCode[] keysDown = null, KeyCode[] keysUp = null)
		{
			frame++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.frameCount = frame;
			Input.SetFrame(touches, keysDown, keysUp);
			List<Action> due = later;
			later = new List<Action>();
			foreach (Action a in due) a();

			List<MonoBehaviour> live = LiveBehaviours();
			foreach (MonoBehaviour mb in live)
			{
				if (!mb || mb.started || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
				mb.started = true;
				object r = Call(mb, "Start");
				if (r is IEnumerator) StartCoroutine(mb, (IEnumerator)r);
			}
			foreach (MonoBehaviour mb in live)
				if (mb && mb.started && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "Update");

			foreach (Coroutine co in coroutines.ToList())
			{
				if (co.done) continue;
				if (!co.owner || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
				if (co.waitUntil > Time.time + 1e-5f) continue;
				if (co.waitFor is Coroutine && !((Coroutine)co.waitFor).done) continue;
				if (co.waitFor is AsyncOperation && !((AsyncOperation)co.waitFor).isDone) continue;
				if (co.waitFor is WWW && !((WWW)co.waitFor).isDone) continue;
				Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
			FlushDestroy();
			Input.SetFrame(null, null);
		}

		public static void SendApplicationPause(bool paused)
		{
			foreach (MonoBehaviour mb in LiveBehaviours()) Call(mb, "OnApplicationPause", paused);
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToList())
				if (go && go.activeInHierarchy)
					foreach (Component c in go.components.ToList())
						if (c is MonoBehaviour && c && ((MonoBehaviour)c).awoken) list.Add((MonoBehaviour)c);
			return list;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			string method = routine.GetType().Name;
			int lt = method.IndexOf('<'), gt = method.IndexOf('>');
			if (lt >= 0 && gt > lt) method = method.Substring(lt + 1, gt - lt - 1);
			Coroutine co = new Coroutine { owner = owner, routine = routine, method = method };
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string method)
		{
			foreach (Coroutine co in coroutines)
				if (co.owner == owner && (method == null || co.method == method)) co.done = true;
		}

		static void Advance(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { LogException(e); more = false; }
			if (!more) { co.done = true; return; }
			object y = co.routine.Current;
			co.waitFor = y;
			co.waitUntil = y is WaitForSeconds ? Time.time + ((WaitForSeconds)y).seconds : Time.time + 1e-4f;
		}

		/// <summary>For the pool stand-in: sends a message to every component of a hierarchy, as BroadcastMessage.</summary>
		public static void Broadcast(Transform root, string method)
		{
			foreach (Component c in root.gameObject.components.ToList()) Call(c, method);
			foreach (Transform child in root.children.ToList()) Broadcast(child, method);
		}

		internal static object Call(Component target, string method, params object[] args)
		{
			MethodInfo m = FindMethod(target.GetType(), method);
			if (m == null || m.GetParameters().Length != args.Length) return null;
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { LogException(e.InnerException); return null; }
		}

		// the message method a component's class (or a base below MonoBehaviour) declares, looked up once a class
		static MethodInfo FindMethod(Type type, string method)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, method);
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			return methods[key] = m;
		}

		static void LogException(Exception e)
		{
			errors.Add(e);
			Debug.LogError(e.ToString());
		}

		internal static void Awake(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.awoken) return;
			mb.awoken = true;
			Call(mb, "Awake");
		}

		internal static void AwakeTree(Transform t)
		{
			if (!t.gameObject.activeInHierarchy || t.gameObject.isPrefab) return;
			foreach (Component c in t.gameObject.components.ToList()) Awake(c);
			foreach (Transform child in t.children.ToList()) AwakeTree(child);
		}

		internal static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name, false) ?? a.GetType("UnityEngine." + name, false);
				if (t != null) return t;
			}
			return null;
		}

		// ---- Instantiate: a deep clone whose references into the original point at the clone ----
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject source = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CloneTree(source.transform, map);
			foreach (KeyValuePair<Object, Object> pair in map.ToList())
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
			copy.name = source.name + "(Clone)";
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			AwakeTree(copy.transform);
			return map[original];
		}

		static GameObject CloneTree(Transform source, Dictionary<Object, Object> map)
		{
			GameObject src = source.gameObject;
			GameObject go = new GameObject(src.name, false);
			go.activeSelf = src.activeSelf;
			go.layer = src.layer;
			go.transform.localPosition = source.localPosition;
			go.transform.localRotation = source.localRotation;
			go.transform.localScale = source.localScale;
			map[src] = go;
			map[source] = go.transform;
			foreach (Component c in src.components)
			{
				if (c is Transform || !c) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.Attach(go);
				go.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in source.children)
			{
				GameObject childCopy = CloneTree(child, map);
				childCopy.transform.SetParentRaw(go.transform);
			}
			return go;
		}

		// as Unity's serializer leaves them: a public string, array or list field is never null
		internal static void InitSerializedFields(Component c)
		{
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (f.IsInitOnly || f.IsNotSerialized || f.GetValue(c) != null) continue;
				if (f.FieldType == typeof(string)) f.SetValue(c, "");
				else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
				else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(f.FieldType));
			}
		}

		static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
		{
			Assembly engine = typeof(Player).Assembly;
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component) && t != null; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					if (!f.IsPublic && t.Assembly != engine) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				}
			}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			Object o = value as Object;
			if (!ReferenceEquals(o, null)) { Object mapped; return map.TryGetValue(o, out mapped) ? mapped : o; }
			Array array = value as Array;
			if (array != null)
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
				return copy;
			}
			IList list = value as IList;
			if (list != null && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(CopyValue(item, map));
				return copy;
			}
			return value;
		}

		// ---- Destroy: deferred to the end of the frame ----
		internal static void Destroy(Object obj)
		{
			if (obj) pendingDestroy.Add(obj);
		}

		static void FlushDestroy()
		{
			while (pendingDestroy.Count > 0)
			{
				Object obj = pendingDestroy[0];
				pendingDestroy.RemoveAt(0);
				if (!obj) continue;
				GameObject go = obj as GameObject;
				if (go == null && obj is Transform) go = ((Transform)obj).gameObject;
				if (go != null)
				{
					if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
					MarkDestroyed(go);
				}
				else if (obj is Component)
				{
					((Component)obj).gameObject.components.Remove((Component)obj);
					obj.destroyed = true;
				}
				else obj.destroyed = true;
			}
			objects.RemoveAll(o => !o);
		}

		static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components) c.destroyed = true;
			foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
		}
	}
}

