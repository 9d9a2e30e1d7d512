// A plain stand-in for part of the Unity engine (not Unity's code). Host is NOT Unity's API: it is
// what the engine itself does here (running frames, setting input, filling scenes, registering
// assets), for the example and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Host
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Object> pendingDestroys = new List<Object>();
		internal static readonly Dictionary<string, List<Object>> resources = new Dictionary<string, List<Object>>();
		internal static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
		internal static int? pendingScene;
		/// <summary>The last Graphics.Blit: source, destination (null: the screen) and material.</summary>
		public static (Texture source, RenderTexture destination, Material material) lastBlit;
		/// <summary>The last mixer snapshot transitioned to, and over how long.</summary>
		public static (Audio.AudioMixerSnapshot snapshot, float time) snapshot;
		static GameObject pressed, hovered;

		/// <summary>Seconds of game time one frame takes, before Time.timeScale.</summary>
		const float frameStep = 1f / 30;

		/// <summary>Runs one frame, in Unity's order.</summary>
		public static void Frame()
		{
			Time.deltaTime = frameStep * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.timeSinceLevelLoad += Time.deltaTime;
			Input.NextFrame();
			SendMouseMessages();
			foreach (MonoBehaviour b in Running()) {
				if (!b.started && b.isActiveAndEnabled) {
					b.started = true;
					b.SendMessageIfPresent("Start");
				}
			}
			foreach (MonoBehaviour b in Running()) {
				if (b.started && b.isActiveAndEnabled) b.SendMessageIfPresent("Update");
			}
			foreach (ParticleSystem ps in objects.ToArray().Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<ParticleSystem>())) ps.StepStopAction();
			foreach (Camera cam in objects.ToArray().SelectMany(o => o.GetComponents<Camera>()).Where(c => c.isActiveAndEnabled)) {
				foreach (MonoBehaviour b in cam.gameObject.GetComponents<MonoBehaviour>().Where(b => b.isActiveAndEnabled)) {
					var source = new RenderTexture(cam.pixelWidth, cam.pixelHeight, 24);
					b.SendMessageIfPresent("OnRenderImage", source, cam.targetTexture);
				}
			}
			EndOfFrame();
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++) Frame();
		}

		/// <summary>Runs frames until the given scene is the active one, at most maxFrames.</summary>
		public static bool FramesUntilScene(int buildIndex, int maxFrames = 1000)
		{
			for (int i = 0; i < maxFrames && SceneManager.GetActiveScene().buildIndex != buildIndex; i++) Frame();
			return SceneManager.GetActiveScene().buildIndex == buildIndex;
		}

		static List<MonoBehaviour> Running() => objects.ToArray().Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<MonoBehaviour>()).ToList();

		static void EndOfFrame()
		{
			while (pendingDestroys.Count > 0) {
				Object o = pendingDestroys[0];
				pendingDestroys.RemoveAt(0);
				if (!o) continue;
				if (o is GameObject go) go.DestroyNow();
				else if (o is Component c) c.gameObject.RemoveComponent(c);
				else o.destroyed = true;
			}
			if (pendingScene is int index) {
				pendingScene = null;
				foreach (GameObject go in objects.ToArray()) {
					if (go && go.transform.parent == null && !go.keptOnLoad) go.DestroyNow();
				}
				SceneManager.active = new Scene(index);
				Time.timeSinceLevelLoad = 0;
				SceneManager.RaiseLoaded();
			}
		}

		static void SendMouseMessages()
		{
			GameObject target = null;
			Camera cam = Camera.main;
			if (cam && Physics.RaycastAll(cam.ScreenPointToRay(Input.mousePosition), float.PositiveInfinity) is RaycastHit[] hits && hits.Length > 0) {
				Transform t = hits[0].collider.transform;
				for (Transform p = t; p != null; p = p.parent) {
					if (p.GetComponent<Rigidbody>()) { t = p; break; }
				}
				target = t.gameObject;
			}
			if (target != hovered && target) Send(target, "OnMouseEnter");
			hovered = target;
			if (Input.GetMouseButtonDown(0) && target) {
				pressed = target;
				Send(target, "OnMouseDown");
			}
			if (Input.GetMouseButtonUp(0) && pressed) {
				Send(pressed, "OnMouseUp");
				pressed = null;
			}
		}

		static void Send(GameObject go, string message)
		{
			foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>()) {
				if (b.isActiveAndEnabled) b.SendMessageIfPresent(message);
			}
		}

		internal static MethodInfo FindMessage(Type type, string name, int argCount)
		{
			var key = (type, name, argCount);
			if (!messages.TryGetValue(key, out MethodInfo found)) {
				for (Type t = type; t != null && found == null; t = t.BaseType) {
					found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
				}
				messages[key] = found;
			}
			return found;
		}

		/// <summary>Sets the pointer (screen pixels) and whether the left button is held.</summary>
		public static void SetPointer(float x, float y, bool held)
		{
			Input.mousePosition = new Vector3(x, y, 0);
			Input.mouseHeld = held;
		}

		public static void SetKey(KeyCode key, bool held) => Input.SetKey(key, held);

		/// <summary>Registers an asset that Resources.LoadAll finds under the path.</summary>
		public static void AddResource(string path, Object asset)
		{
			if (!resources.TryGetValue(path, out var list)) resources[path] = list = new List<Object>();
			list.Add(asset);
		}

		/// <summary>Registers a shader that Shader.Find finds by name.</summary>
		public static Shader AddShader(string name) => shaders[name] = new Shader { name = name };

		/// <summary>Makes a clip of the given length in seconds.</summary>
		public static AudioClip MakeClip(string name, float length) => new AudioClip { name = name, length = length };

		/// <summary>Sets the screen size in pixels.</summary>
		public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

		/// <summary>Destroys everything, sending no messages, and clears time, input, scenes, PlayerPrefs and assets.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects) {
				foreach (Component c in go.components) c.destroyed = true;
				go.destroyed = true;
			}
			objects.Clear();
			pendingDestroys.Clear();
			resources.Clear();
			shaders.Clear();
			pendingScene = null;
			pressed = hovered = null;
			lastBlit = default;
			snapshot = default;
			Time.Reset();
			Input.Reset();
			PlayerPrefs.DeleteAll();
			SceneManager.Reset();
			AudioListener.volume = 1;
			Screen.width = 800;
			Screen.height = 600;
		}
	}

	public static class Time
	{
		public static float deltaTime, time, timeSinceLevelLoad;
		public static float timeScale = 1;
		internal static void Reset() { deltaTime = time = timeSinceLevelLoad = 0; timeScale = 1; }
	}

	internal static class Screen
	{
		internal static int width = 800, height = 600;
	}

	public enum KeyCode { None, UpArrow, DownArrow, RightArrow, LeftArrow }

	public static class Input
	{
		public static Vector3 mousePosition { get; internal set; }
		internal static bool mouseHeld;
		static bool mouseWas, mouseNow;
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), was = new HashSet<KeyCode>(), now = new HashSet<KeyCode>();

		internal static void SetKey(KeyCode key, bool down) { if (down) held.Add(key); else held.Remove(key); }

		/// <summary>Takes the host's input state for this frame; Down and Up hold where it changed.</summary>
		internal static void NextFrame()
		{
			mouseWas = mouseNow;
			mouseNow = mouseHeld;
			was.Clear();
			was.UnionWith(now);
			now.Clear();
			now.UnionWith(held);
		}

		internal static void Reset()
		{
			mousePosition = Vector3.zero;
			mouseHeld = mouseWas = mouseNow = false;
			held.Clear(); was.Clear(); now.Clear();
		}

		public static bool GetMouseButton(int button) => button == 0 && mouseNow;
		internal static bool GetMouseButtonDown(int button) => button == 0 && mouseNow && !mouseWas;
		internal static bool GetMouseButtonUp(int button) => button == 0 && !mouseNow && mouseWas;
		public static bool GetKey(KeyCode key) => now.Contains(key);
		public static bool GetKeyDown(KeyCode key) => now.Contains(key) && !was.Contains(key);
		public static bool GetKeyUp(KeyCode key) => !now.Contains(key) && was.Contains(key);
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
		public static int GetInt(string key, int defaultValue = 0) => ints.TryGetValue(key, out int v) ? v : defaultValue;
		public static void SetInt(string key, int value) { ints[key] = value; }
		public static void DeleteAll() => ints.Clear();
	}

	public static class Application
	{
		public static int targetFrameRate = -1;
		/// <summary>The StreamingAssets folder beside the running build.</summary>
		public static string streamingAssetsPath = System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
	}

	public static class JsonUtility
	{
		static readonly System.Text.Json.JsonSerializerOptions options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };
		public static T FromJson<T>(string json) => System.Text.Json.JsonSerializer.Deserialize<T>(json, options);
	}

	public static class Resources
	{
		/// <summary>The assets the host registered under that path.</summary>
		public static T[] LoadAll<T>(string path) where T : Object =>
			Host.resources.TryGetValue(path, out var list) ? list.OfType<T>().ToArray() : new T[0];
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public Scene(int index) { buildIndex = index; }
		public int buildIndex { get; }
		public string name => "Scene " + buildIndex;
	}

	public static class SceneManager
	{
		internal static Scene active;
		public static int sceneCountInBuildSettings = 21;

		/// <summary>Raised when a load takes effect: the host fills the scene there.</summary>
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() => active;

		/// <summary>Takes effect at the end of the frame.</summary>
		public static void LoadScene(int buildIndex) { Host.pendingScene = buildIndex; }

		internal static void RaiseLoaded() => sceneLoaded?.Invoke(active, LoadSceneMode.Single);

		internal static void Reset()
		{
			active = new Scene(0);
			sceneLoaded = null;
			sceneCountInBuildSettings = 21;
		}
	}
}

namespace UnityEngine.Analytics
{
	/// <summary>Stand-in for the analytics service: writes the event to the console, sends nothing.</summary>
	public static class Analytics
	{
		public static void CustomEvent(string eventName, System.Collections.Generic.IDictionary<string, object> data)
		{
			Console.WriteLine("Analytics: " + eventName + " " + string.Join(", ", data.Select(p => p.Key + "=" + p.Value)));
		}
	}
}
