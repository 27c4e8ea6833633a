// Stand-in for the Unity Player (the frame loop, the scene and the host's input), written from the
// project's own calls. The host (the example, the tests) starts it, builds the scene in code and
// steps frames; one scene per process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public static partial class Player
	{
		internal class Invocation
		{
			public MonoBehaviour target;
			public string method;
			public int dueFrame;
		}

		internal static List<GameObject> roots = new List<GameObject>();
		internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static List<Invocation> invokes = new List<Invocation>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<string, MethodInfo> s_messages = new Dictionary<string, MethodInfo>();

		/// <summary>Set by Application.Quit.</summary>
		public static bool isQuitting { get; internal set; }

		/// <summary>Exceptions thrown by the game's code; the frame goes on, as in Unity.</summary>
		public static List<Exception> errors { get; } = new List<Exception>();

		[DllImport("user32.dll")] static extern IntPtr GetActiveWindow();
		[DllImport("user32.dll")] internal static extern bool MoveWindow(IntPtr hWnd, int x, int y, int w, int h, int repaint);
		[DllImport("user32.dll")] internal static extern bool GetWindowRect(IntPtr hWnd, out RectInt rect);
		[DllImport("user32.dll")] static extern bool ShowWindow(IntPtr hWnd, int cmd);
		[DllImport("user32.dll")] static extern bool SystemParametersInfo(uint action, uint param, ref RectInt rect, uint winIni);

		internal struct RectInt
		{
			public int left, top, right, bottom;
		}

		internal static IntPtr window => GetActiveWindow();

		/// <summary>
		/// Starts the player on a fresh scene: the old scene and assets are gone, time is 0, the
		/// PlayerPrefs are read back from persistentDataPath and the
		/// [RuntimeInitializeOnLoadMethod] methods run.
		/// </summary>
		public static void Start(string dataPath, string persistentDataPath)
		{
			foreach (GameObject go in SceneObjects(true).ToList()) MarkDestroyed(go);
			foreach (Object a in assets.Values) a.m_destroyed = true;
			roots.Clear();
			assets.Clear();
			destroyQueue.Clear();
			invokes.Clear();
			coroutines.Clear();
			errors.Clear();
			Input.s_keysDown.Clear();
			isQuitting = false;
			Time.frameCount = 0;
			Application.dataPath = dataPath;
			Application.persistentDataPath = persistentDataPath;
			PlayerPrefs.Load();
			Cursor.Reset();
			QualitySettings.Reset();
			UI.Selectable.s_selected = null;
			Debug.unityLogger.logEnabled = true;
			// The stand-in display: its modes, the desktop and a 1024x768 window.
			SetDisplay(new[] { Mode(1280, 720, 60), Mode(1366, 768, 60), Mode(1600, 900, 60), Mode(1920, 1080, 30),
				Mode(1920, 1080, 60), Mode(1024, 768, 60), Mode(1920, 1200, 60) }, Mode(1920, 1080, 60), 40);
			ShowWindow(window, 9);
			Screen.SetResolution(1024, 768, false);
			RunInitializeOnLoadMethods();
		}

		static Resolution Mode(int w, int h, int hz) => new Resolution { width = w, height = h, refreshRate = hz };

		/// <summary>The display's modes and desktop; the work area is the desktop less a taskbar.</summary>
		public static void SetDisplay(Resolution[] modes, Resolution desktop, int taskbarHeight)
		{
			Screen.s_resolutions = modes;
			Screen.s_desktop = desktop;
			var work = new RectInt { left = 0, top = 0, right = desktop.width, bottom = desktop.height - taskbarHeight };
			SystemParametersInfo(0x002F, 0, ref work, 0);
		}

		/// <summary>Minimizes (6), maximizes (3) or restores (9) the window, as ShowWindow does.</summary>
		public static void ShowPlayerWindow(int cmd) => ShowWindow(window, cmd);

		static void RunInitializeOnLoadMethods()
		{
			try { Assembly.Load("Assembly-CSharp"); } catch (System.IO.IOException) { }
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (!asm.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine")) continue;
				foreach (Type t in asm.GetTypes())
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) m.Invoke(null, null);
			}
		}

		/// <summary>Registers an asset (prefab, clip, texture, font) that Resources.Load finds by path.</summary>
		public static void RegisterAsset(string path, Object asset)
		{
			if (asset is GameObject go)
			{
				roots.Remove(go);
				foreach (GameObject g in Tree(go)) g.m_isAsset = true;
				go.m_active = true;
			}
			assets[path] = asset;
		}

		/// <summary>Runs one frame of 1/60 s; input, when given, is handled first, as the event system does.</summary>
		public static void Step(Action input = null)
		{
			Time.frameCount++;
			if (input != null) Guard(input);
			List<Behaviour> live = SceneObjects(false).SelectMany(g => g.m_components.OfType<Behaviour>()).ToList();
			foreach (Behaviour b in live)
			{
				if (!b.m_started && Alive(b))
				{
					b.m_started = true;
					Send(b, "Start");
				}
			}
			foreach (Behaviour b in live)
				if (b.m_started && Alive(b)) Send(b, "Update");
			foreach (Invocation i in invokes.Where(i => i.dueFrame <= Time.frameCount).ToList())
			{
				invokes.Remove(i);
				if (!i.target.m_destroyed) Guard(() => FindMethod(i.target.GetType(), i.method).Invoke(i.target, null));
			}
			foreach (Coroutine co in coroutines.ToList())
			{
				if (co.owner.m_destroyed || !co.owner.m_gameObject.activeInHierarchy) co.done = true;
				else if (co.resumeFrame <= Time.frameCount) Guard(co.Advance);
			}
			coroutines.RemoveAll(c => c.done);
			foreach (Object o in destroyQueue.ToList()) DestroyNow(o);
			destroyQueue.Clear();
			Input.s_keysDown.Clear();
		}

		/// <summary>Runs the frames of that many seconds.</summary>
		public static void Wait(float seconds)
		{
			for (int i = Frames(seconds); i > 0; i--) Step();
		}

		/// <summary>Presses key for one frame.</summary>
		public static void Key(string key) => Step(() => Input.s_keysDown.Add(key));

		/// <summary>Pointer input on an object, each in one frame: "enter", "exit", "press", "release" or "click".</summary>
		public static void Pointer(GameObject go, string kind)
		{
			Step(() =>
			{
				var data = new PointerEventData();
				if (kind == "enter") Handle<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
				if (kind == "exit") Handle<IPointerExitHandler>(go, h => h.OnPointerExit(data));
				if (kind == "press" || kind == "click") Handle<IPointerDownHandler>(go, h => h.OnPointerDown(data));
				if (kind == "release" || kind == "click")
				{
					Handle<IPointerUpHandler>(go, h => h.OnPointerUp(data));
					Handle<IPointerClickHandler>(go, h => h.OnPointerClick(data));
				}
			});
		}

		/// <summary>A drag of a Slider to value: press, move, end of drag and release, in one frame.</summary>
		public static void Drag(GameObject go, float value)
		{
			Step(() =>
			{
				var data = new PointerEventData();
				Handle<IPointerDownHandler>(go, h => h.OnPointerDown(data));
				go.GetComponent<UI.Slider>().value = value;
				Handle<IEndDragHandler>(go, h => h.OnEndDrag(data));
				Handle<IPointerUpHandler>(go, h => h.OnPointerUp(data));
			});
		}

		static void Handle<T>(GameObject go, Action<T> call)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.m_components.ToList())
				if (c is T h && (!(c is Behaviour b) || b.m_enabled)) call(h);
		}

		internal static int Frames(float seconds) => Math.Max(0, (int)Math.Ceiling(seconds / Time.FrameTime - 0.001));

		static bool Alive(Behaviour b) => !b.m_destroyed && b.m_enabled && b.m_gameObject.activeInHierarchy;

		internal static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e)
			{
				if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				errors.Add(e);
				Console.Error.WriteLine("Exception: " + e);
			}
		}

		static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			if (s_messages.TryGetValue(key, out MethodInfo m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(Behaviour); t = t.BaseType)
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			return s_messages[key] = m;
		}

		/// <summary>Calls the message (Awake, OnEnable, Start, Update, ...) by name, any visibility.</summary>
		internal static void Send(Behaviour b, string message)
		{
			MethodInfo m = FindMethod(b.GetType(), message);
			if (m != null) Guard(() => m.Invoke(b, null));
		}

		internal static void Awake(Behaviour b)
		{
			if (b.m_awoken) return;
			b.m_awoken = true;
			Send(b, "Awake");
		}

		/// <summary>Sends Awake/OnEnable or OnDisable to the tree whose activeInHierarchy changed.</summary>
		internal static void ActivationChanged(GameObject go, bool wasActive)
		{
			bool nowActive = go.activeInHierarchy;
			if (wasActive != nowActive && !go.m_isAsset) Walk(go, nowActive, true);
		}

		static void Walk(GameObject g, bool nowActive, bool root)
		{
			if (!root && !g.m_active) return;
			foreach (Behaviour b in g.m_components.OfType<Behaviour>().ToList())
			{
				if (nowActive)
				{
					Awake(b);
					if (b.m_enabled) Send(b, "OnEnable");
				}
				else if (b.m_enabled && b.m_awoken)
				{
					Send(b, "OnDisable");
				}
			}
			foreach (Transform c in g.transform.m_children.ToList()) Walk(c.m_gameObject, nowActive, false);
		}

		internal static void AddToScene(GameObject root)
		{
			foreach (GameObject g in Tree(root)) g.m_isAsset = false;
			roots.Add(root);
			ActivationChanged(root, false);
		}

		internal static IEnumerable<GameObject> Tree(GameObject go)
		{
			yield return go;
			foreach (Transform c in go.transform.m_children.ToList())
				foreach (GameObject g in Tree(c.m_gameObject)) yield return g;
		}

		/// <summary>Every object of the scene in hierarchy order; only the active ones unless includeInactive.</summary>
		internal static IEnumerable<GameObject> SceneObjects(bool includeInactive)
		{
			foreach (GameObject r in roots.ToList())
				foreach (GameObject g in Tree(r))
					if (!g.m_destroyed && (includeInactive || g.activeInHierarchy)) yield return g;
		}

		static void DestroyNow(Object o)
		{
			if (o.m_destroyed) return;
			if (o is GameObject go)
			{
				if (go.activeInHierarchy) go.SetActive(false);
				foreach (GameObject g in Tree(go))
					foreach (Behaviour b in g.m_components.OfType<Behaviour>())
						if (b.m_awoken) Send(b, "OnDestroy");
				if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
				else roots.Remove(go);
				MarkDestroyed(go);
			}
			else if (o is Component c)
			{
				if (c is Behaviour b && b.m_awoken)
				{
					if (b.m_enabled && c.m_gameObject.activeInHierarchy) Send(b, "OnDisable");
					Send(b, "OnDestroy");
				}
				c.m_gameObject.m_components.Remove(c);
				c.m_destroyed = true;
			}
			else
			{
				o.m_destroyed = true;
			}
		}

		static void MarkDestroyed(GameObject go)
		{
			foreach (GameObject g in Tree(go).ToList())
			{
				g.m_destroyed = true;
				foreach (Component c in g.m_components) c.m_destroyed = true;
			}
		}
	}
}
