// Stand-in for UnityEngine's runtime services (Unity 4.x shapes) as an Android player: Application, Screen, Input,
// Time, Debug, SystemInfo, Resources, WWW, AssetBundle, and the engine components the game uses (no rendering, no sound).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace UnityEngine
{
	public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None = 0, Escape = 27 }

	public sealed class Application
	{
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		/// <summary>The app package (a zip whose assets/ holds StreamingAssets).</summary>
		public static string dataPath { get; set; } = "";
		public static string persistentDataPath { get; set; } = "";
		public static string streamingAssetsPath { get { return "jar:file://" + dataPath + "!/assets"; } }
		/// <summary>Where Resources.Load finds its prefabs (src/Assets/Resources, copied beside the build).</summary>
		public static string resourcesPath { get; set; } = "";
		public static readonly List<string> openedURLs = new List<string>();
		public static bool quitRequested;

		public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("Application.OpenURL " + url); }
		public static void Quit() { quitRequested = true; Debug.Log("Application.Quit"); }
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { Player.LoadScene(levelName); return new AsyncOperation { isDone = true }; }
		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			foreach (GameObject go in new List<GameObject>(Player.Objects)) if (go.transform.parent == null) Object.Destroy(go);
			return LoadLevelAdditiveAsync(levelName);
		}
	}

	public sealed class Screen
	{
		public static int width { get; set; } = 640;
		public static int height { get; set; } = 960;
		public static float dpi { get; set; } = 326;
	}

	public struct Touch
	{
		public Touch(TouchPhase phase, Vector2 position) { this.phase = phase; this.position = position; }
		public TouchPhase phase { get; private set; }
		public Vector2 position { get; private set; }
	}

	public sealed class Input
	{
		static Touch[] _touches = new Touch[0];
		static KeyCode[] down = new KeyCode[0], up = new KeyCode[0];
		public static bool multiTouchEnabled { get; set; }
		public static Touch[] touches { get { return _touches; } }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool GetKeyDown(KeyCode key) { return Array.IndexOf(down, key) >= 0; }
		public static bool GetKeyUp(KeyCode key) { return Array.IndexOf(up, key) >= 0; }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }

		internal static void SetFrame(Touch[] t, KeyCode[] keysDown, KeyCode[] keysUp = null)
		{
			_touches = t ?? new Touch[0];
			down = keysDown ?? new KeyCode[0];
			up = keysUp ?? new KeyCode[0];
		}
	}

	public sealed class Time
	{
		public static float deltaTime { get; internal set; }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public sealed class Debug
	{
		public static TextWriter output = Console.Error;
		public static void Log(object message) { output.WriteLine(message); }
		public static void LogWarning(object message) { output.WriteLine(message); }
		public static void LogError(object message) { output.WriteLine("ERROR: " + message); }
	}

	public sealed class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
	}

	public sealed class Resources
	{
		static readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

		public static Object Load(string path)
		{
			GameObject prefab;
			if (loaded.TryGetValue(path, out prefab)) return prefab;
			string file = Path.Combine(Application.resourcesPath, path + ".prefab");
			if (!File.Exists(file)) { Debug.LogWarning("Resources.Load: no " + file); return null; }
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return loaded[path] = Prefab.Build(doc.DocumentElement);
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}

	public sealed class AssetBundle : Object
	{
		readonly XmlElement root;
		readonly Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>();
		internal AssetBundle(XmlElement root) { this.root = root; }

		public Object Load(string name)
		{
			GameObject prefab;
			if (assets.TryGetValue(name, out prefab)) return prefab;
			foreach (XmlNode node in root.ChildNodes)
				if (node is XmlElement && ((XmlElement)node).GetAttribute("name") == name)
					return assets[name] = Prefab.Build((XmlElement)node);
			return null;
		}

		public void Unload(bool unloadAllLoadedObjects) { assets.Clear(); }
	}

	public sealed class WWW : IDisposable
	{
		readonly Task<byte[]> request;
		byte[] data;
		string _error;

		public WWW(string url)
		{
			try
			{
				if (url.StartsWith("http://") || url.StartsWith("https://")) { request = Client().GetByteArrayAsync(url); return; }
				if (url.StartsWith("jar:file://"))
				{
					string[] parts = url.Substring("jar:file://".Length).Split(new[] { "!/" }, 2, StringSplitOptions.None);
					using (ZipArchive zip = ZipFile.OpenRead(parts[0]))
					{
						ZipArchiveEntry entry = zip.GetEntry(parts[1]);
						if (entry == null) throw new FileNotFoundException("no entry " + parts[1] + " in " + parts[0]);
						using (Stream s = entry.Open()) using (MemoryStream m = new MemoryStream()) { s.CopyTo(m); data = m.ToArray(); }
					}
					return;
				}
				data = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring("file://".Length) : url);
			}
			catch (Exception e) { _error = e.Message; }
		}

		// the http_proxy setting is read at each request, so a stand-in server on this machine can answer
		static HttpClient Client()
		{
			string proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
			HttpClientHandler handler = new HttpClientHandler();
			if (string.IsNullOrEmpty(proxy)) handler.UseProxy = false;
			else handler.Proxy = new System.Net.WebProxy(proxy);
			return new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(10) };
		}

		public bool isDone { get { return request == null || request.IsCompleted; } }
		public string error
		{
			get
			{
				if (request != null && request.IsCompleted && request.Exception != null) return request.Exception.GetBaseException().Message;
				return _error;
			}
		}
		public byte[] bytes
		{
			get
			{
				if (request != null) return request.IsCompletedSuccessfully ? request.Result : new byte[0];
				return data ?? new byte[0];
			}
		}
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public AssetBundle assetBundle
		{
			get
			{
				if (bytes.Length == 0) return null;
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(text.TrimStart('\uFEFF'));
				return new AssetBundle(doc.DocumentElement);
			}
		}
		public void Dispose() { }
	}

	// ---- engine components ----
	public class Camera : Behaviour
	{
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 p = transform.position;
			return new Ray(new Vector3(p.x + position.x, p.y + position.y, p.z), new Vector3(0, 0, 1));
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		// as in Unity, a disabled collider or one on an inactive object has empty bounds at the origin
		public Bounds bounds { get { return enabled && gameObject.activeInHierarchy ? WorldBounds() : new Bounds(Vector3.zero, Vector3.zero); } }
		protected virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
		protected override Bounds WorldBounds() { return new Bounds(transform.position, Vector3.Scale(size, transform.lossyScale)); }
	}

	public class Material : Object
	{
		public Vector2 mainTextureOffset { get; set; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material material { get; set; } = new Material();
	}

	public class MeshRenderer : Renderer { }

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1;
		// a placeholder clip is silent and lasts half a second, unless it loops
		bool playing;
		float end;
		public bool isPlaying { get { return playing && (loop || Time.time < end); } }
		public void Play() { playing = clip != null; end = Time.time + 0.5f; }
		public void Stop() { playing = false; }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1;
	}

	public class ScriptableObject : Object { }
	public sealed class GUISkin : ScriptableObject { }
}
