// The scene that Unity would load, built in code (Unity's scene file is not written), with blank
// placeholder assets: each has only a name and a size. The tests build the same scene.
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Scene
{
	/// <summary>Registers the assets and builds the scene; the first frame starts it.</summary>
	public static void Build()
	{
		// The single-image movie prefab comes back from here to become moviePrefab[0].
		GameObject eventMovie = RegisterAssets();

		GameObject camera = new GameObject("Main Camera");
		// The MainCamera tag is what lets Camera.main find this camera.
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 1, -10);
		camera.AddComponent<Camera>();

		// Built inactive, so that Awake sees the fields as an Inspector would have set them.
		GameObject settings = new GameObject("Settings");
		settings.SetActive(false);
		settings.AddComponent<ConfigrationManager>().autoAdjustWindowWorkArea = true;
		ELSoundManager sound = settings.AddComponent<ELSoundManager>();
		// ID 0 of each list is what SoundEffectButton and SystemSoundButton play.
		sound.soundEffects = new[] { Clip("se_ok", 0.5f) };
		sound.systemSounds = new[] { Clip("system_beep", 0.3f) };
		settings.SetActive(true);

		GameObject canvas = Ui("Canvas", null, 0, 0, 1280, 720);
		canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1280, 720);
		GameObject background = Ui("Background", canvas, 0, 0, 1280, 720);
		background.AddComponent<Image>();
		background.AddComponent<AutoFillColor>();

		GameObject mainLoop = new GameObject("MainLoop");
		MessageWindowManager windows = mainLoop.AddComponent<MessageWindowManager>();
		// Window 0 pages with a wait and takes clicks anywhere on screen; window 1 scrolls and
		// takes clicks only on itself. Both are centred horizontally, at y -250 and y 200.
		windows.windows = new[] {
			Window(canvas, windows, "MessageWindow", -250, 1200, 200, 24, MessageWindowValueList.MessageType.PAGE_WITH_WAIT, MessageWindowValueList.ClickArea.FULL_SCREEN),
			Window(canvas, windows, "ScrollWindow", 200, 600, 100, 24, MessageWindowValueList.MessageType.SCROLL, MessageWindowValueList.ClickArea.WINDOW_ONLY),
		};

		// Both menus carry the Menu tag and a label with their own name, and they start inactive.
		foreach (string name in new[] { "Menu1", "Menu2" })
		{
			GameObject menu = Ui(name, canvas, 0, 100, 300, 200);
			menu.tag = "Menu";
			menu.AddComponent<Image>();
			Label(menu, name);
			menu.SetActive(false);
		}
		// Panel is the object that the Enable, Disable, Toggle and CameraMode buttons act on.
		GameObject panel = Ui("Panel", canvas, 500, 250, 200, 100);
		panel.AddComponent<Image>().color = new Color(0.8f, 0.8f, 0.2f);

		BuildSettingsUi(canvas);

		GameScriptManager script = mainLoop.AddComponent<GameScriptManager>();
		script.canvas = canvas;
		// moviePrefab[1] is read back through Resources.Load, so RegisterAssets must already have
		// registered prefab/EventMovieDouble.
		script.moviePrefab = new[] { eventMovie, (GameObject)Resources.Load("prefab/EventMovieDouble") };
		MainLoop loop = mainLoop.AddComponent<MainLoop>();
		// These MainLoop fields are private, so they are set by reflection: the script name main
		// and the local-file switch.
		SetField(loop, "mainScript", "main");
		SetField(loop, "enableLocalFile", true);

		GameObject buttons = Ui("Buttons", canvas, -560, 0, 160, 400);
		// Each button is stacked under the previous one by HookButton's child count, so the order
		// of these calls is the order on screen.
		HookButton(buttons, "StartButton", () => script.OnClick("start"));
		HookButton(buttons, "EnableButton", () => script.EnableGameObject(panel));
		HookButton(buttons, "DisableButton", () => script.DisableGameObject(panel));
		HookButton(buttons, "ToggleButton", () => script.ToggleGameObject(panel));
		HookButton(buttons, "CameraModeButton", () => script.Test_CameraModeAutoChange(panel));
		HookButton(buttons, "DebugInfoButton", () => script.DebugInfo(1));
		HookButton(buttons, "SoundEffectButton", () => script.PlaySoundEffectID(0));
		HookButton(buttons, "SystemSoundButton", () => script.PlaySystemSoundID(0));
		HookButton(buttons, "QuitButton", () => script.QuitGame());

		// Fade is added after the other canvas children, and in Unity UI later siblings draw over
		// earlier ones. It starts clear, so it hides nothing until FadeManager recolours it.
		GameObject fade = Ui("Fade", canvas, 0, 0, 1280, 720);
		fade.AddComponent<Image>().color = Color.clear;
		fade.AddComponent<FadeManager>();

		GameObject cubeA = Mesh("Cube A", new Vector3(-3, 0, 0));
		GameObject cubeB = Mesh("Cube B", new Vector3(3, 0, 0));
		Basics basics = new GameObject("Basics").AddComponent<Basics>();
		basics.cubeA = cubeA.transform;
		basics.cubeB = cubeB.transform;
		GameObject target = Mesh("Target", new Vector3(0, 0, 5));
		// Sequences is given the transform of its own object.
		target.AddComponent<Sequences>().target = target.transform;

		GameObject plane = Mesh("Plane", new Vector3(0, -2, 0));
		// The Pauser here makes a pause stop MovieTest along with the plane's other behaviours.
		plane.AddComponent<Pauser>();
		MovieTest movieTest = plane.AddComponent<MovieTest>();
		// movies is private and is filled with two 320 by 180 movie textures.
		SetField(movieTest, "movies", new[] { new MovieTexture("movietexture/first", 320, 180), new MovieTexture("movietexture/second", 320, 180) });
	}

	static void BuildSettingsUi(GameObject canvas)
	{
		GameObject ui = Ui("SettingsPanel", canvas, 450, -50, 300, 300);
		GameObject resolution = Ui("Resolution", ui, 0, 100, 280, 30);
		// The enum value is stored as a plain int, so this dropdown is bound to port 0,
		// Resolution.
		resolution.AddComponent<DropdownEx>().index = (int)ConfigUIStringIDPortID.Resolution;
		ChangeCursor cursor = resolution.AddComponent<ChangeCursor>();
		// Only the Resolution row gets hand and grab cursors set; the volume rows' ChangeCursor
		// keep their default fields.
		SetField(cursor, "_cursorTexture", Texture("cursor/hand", 32, 32));
		SetField(cursor, "_enableDragCursor", true);
		SetField(cursor, "_dragCursorTexture", Texture("cursor/grab", 32, 32));
		GameObject vsync = Ui("VSync", ui, 0, 60, 280, 30);
		vsync.AddComponent<Toggle>();
		vsync.AddComponent<ToggleEx>().index = (int)ConfigUIBoolPortID.VSync;
		GameObject fullScreen = Ui("FullScreen", ui, 0, 20, 280, 30);
		fullScreen.AddComponent<Slider>();
		ToggleEx fullScreenSwitch = fullScreen.AddComponent<ToggleEx>();
		fullScreenSwitch.index = (int)ConfigUIBoolPortID.FullScreen;
		// FullScreen pairs a Slider with a ToggleEx that has delayON set; Program.Set therefore
		// treats it as a slider.
		fullScreenSwitch.delayON = true;
		string[] volumes = { "SoundEffectVolume", "BGMVolume", "VoiceVolume", "SystemVolume", "MasterVolume" };
		for (int i = 0; i < volumes.Length; i++)
		{
			// The rows go down 30 units at a time from y -20, so index 4, MasterVolume, sits at
			// -140. Each SliderEx index is its position in volumes.
			GameObject volume = Ui(volumes[i], ui, 0, -20 - 30 * i, 280, 30);
			volume.AddComponent<SliderEx>().index = i;
			volume.AddComponent<ChangeCursor>();
		}
	}

	static GameObject RegisterAssets()
	{
		Player.RegisterAsset("movie/intro", new VideoClip("intro", 60, 30, 640, 360));
		Player.RegisterAsset("movie/loop", new VideoClip("loop", 30, 30, 320, 180));
		// title and BG are 60-second clips under their bare names, which is how PlayBGM looks keys
		// up.
		foreach (string name in new[] { "title", "BG" }) Player.RegisterAsset(name, Clip(name, 60f));
		Player.RegisterAsset("click", Clip("click", 0.5f));
		Player.RegisterAsset("face/alice", Texture("face/alice", 128, 128));
		Player.RegisterAsset("face/bob", Texture("face/bob", 128, 128));
		Player.RegisterAsset("font/serif", new Font("font/serif"));

		// The single prefab's root is left inactive; Prefab activates only parts that have a
		// parent.
		GameObject single = Prefab("EventMovie", null);
		single.AddComponent<RawImage>();
		single.AddComponent<VideoPlayer>();
		single.AddComponent<ELMovieControl>();
		single.AddComponent<Pauser>();
		Player.RegisterAsset("prefab/EventMovie", single);

		// Its images fill it, at the size main.txt gives it (the stand-in has no stretching anchors).
		GameObject twin = Prefab("EventMovieDouble", null);
		foreach (string name in new[] { "Image1", "Image2" })
		{
			GameObject image = Prefab(name, twin);
			image.GetComponent<RectTransform>().sizeDelta = new Vector2(160, 90);
			image.AddComponent<RawImage>();
			image.AddComponent<VideoPlayer>();
		}
		SetField(twin.AddComponent<ELMovieControl>(), "_doubleBuffer", true);
		twin.AddComponent<Pauser>();
		Player.RegisterAsset("prefab/EventMovieDouble", twin);

		GameObject choice = Prefab("ChoiceButton", null);
		choice.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 50);
		choice.AddComponent<Image>();
		choice.AddComponent<Button>();
		// Find's fallback matches a choice by the text on this child.
		GameObject text = Prefab("Text", choice);
		text.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 50);
		text.AddComponent<Text>().fontSize = 24;
		Player.RegisterAsset("prefab/ChoiceButton", choice);
		return single;
	}

	/// <summary>Prefab parts are built inactive, so that no message reaches them before they are assets.</summary>
	static GameObject Prefab(string name, GameObject parent)
	{
		// For a child, SetActive(true) sets only its own flag. It stays inactive in the hierarchy
		// while the root is off, so the whole prefab is dormant.
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.SetActive(false);
		if (parent != null)
		{
			go.transform.SetParent(parent.transform, false);
			go.SetActive(true);
		}
		return go;
	}

	static GameObject Ui(string name, GameObject parent, float x, float y, float w, float h)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		// Passing false keeps the local values, and position and size are set after parenting, so
		// they are relative to the parent.
		if (parent != null) go.transform.SetParent(parent.transform, false);
		RectTransform rt = go.GetComponent<RectTransform>();
		rt.anchoredPosition = new Vector2(x, y);
		rt.sizeDelta = new Vector2(w, h);
		return go;
	}

	static void Label(GameObject parent, string text)
	{
		// The label spans the parent's full width at 30 high, centred.
		Text label = Ui("Text", parent, 0, 0, parent.GetComponent<RectTransform>().sizeDelta.x, 30).AddComponent<Text>();
		label.fontSize = 24;
		label.text = text;
	}

	static MessageWindowValueList Window(GameObject canvas, MessageWindowManager manager, string name, float y, float w, float h, int fontSize,
		MessageWindowValueList.MessageType type, MessageWindowValueList.ClickArea clickArea)
	{
		GameObject window = Ui(name, canvas, 0, y, w, h);
		window.AddComponent<Image>().color = new Color(0, 0, 0, 0.5f);
		// The name sits near the top-left corner: for a 1200 by 200 window it is at (-490, 80).
		// The face is at x -530, hidden until enabled.
		Ui("Name", window, -w / 2 + 110, h / 2 - 20, 200, 30).AddComponent<Text>().fontSize = fontSize;
		Image face = Ui("Face", window, -w / 2 + 70, -10, 128, 128).AddComponent<Image>();
		face.enabled = false;
		// The text box is 200 narrower than the window and three font heights tall, 72 at size 24.
		Ui("Text", window, 70, -10, w - 200, 3 * fontSize).AddComponent<Text>().fontSize = fontSize;
		GameObject clip = Ui("ClipArea", window, 0, 0, w, h);
		clip.AddComponent<TransparentUI>();
		// A clip area covering the whole window takes clicks and passes them to the manager with
		// an empty argument.
		clip.AddComponent<Button>().onClick.AddListener(() => manager.OnClick(""));
		return new MessageWindowValueList { window = window, type = type, speed = 2, clickArea = clickArea };
	}

	static void HookButton(GameObject parent, string name, UnityEngine.Events.UnityAction call)
	{
		// childCount is read before this button is parented, so the first button gets y 180, the
		// second 140, and the ninth, QuitButton, -140.
		Button button = Ui(name, parent, 0, 180 - 40 * parent.transform.childCount, 150, 30).AddComponent<Button>();
		button.onClick.AddListener(call);
	}

	static GameObject Mesh(string name, Vector3 position)
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		go.AddComponent<MeshRenderer>();
		return go;
	}

	/// <summary>
	/// A stereo clip at 44100 Hz that is not streamed; 0.5 seconds gives 22050 samples.
	/// </summary>
	static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 2, 44100, false);

	static Texture2D Texture(string name, int w, int h) => new Texture2D(w, h) { name = name };

	/// <summary>Sets a serialized field as Unity's Inspector would, private ones included.</summary>
	public static void SetField(object target, string field, object value)
	{
		// GetField gives null for an unknown name, so a misspelled field throws here while the
		// scene is built. Private fields declared on base classes are not found with these flags.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}
}
