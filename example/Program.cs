// The start: plays the Unity Player's part. It starts the player stand-in, builds the scene, and
// reads commands from standard input, one a line, printing the screen after each.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	const string Help = "commands: wait S | click NAME | press NAME | release NAME | enter NAME | exit NAME | drag NAME VALUE | set NAME VALUE | key K | quit";

	public static int Main(string[] args)
	{
		// With no argument the data folder is example/Assets relative to the working directory; it
		// is made absolute before Player.Start receives it.
		string data = args.Length > 0 ? args[0] : Path.Combine("example", "Assets");
		if (!Directory.Exists(data))
		{
			Console.Error.WriteLine("no data folder: " + data);
			return 1;
		}
		string save = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScriptGame");
		Player.Start(Path.GetFullPath(data), save);
		Scene.Build();
		// Two frames run before the first screen is printed, because Scene.Build leaves the
		// starting to the first frame.
		Player.Step();
		Player.Step();
		Console.WriteLine(Help);
		Console.Write(Player.Render());
		string line;
		// Reading stops at end of input, or as soon as Player.isQuitting is set, as the quit
		// command does.
		while (!Player.isQuitting && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			// Blank lines and lines starting with # are dropped before the echo, so a piped script
			// can carry notes, and Run is never given an empty line.
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			string error = Run(line);
			if (error != null) Console.WriteLine(error);
			Console.Write(Player.Render());
		}
		// At end of input the game is quit directly, outside any frame, unless it is already
		// quitting.
		if (!Player.isQuitting) Application.Quit();
		Console.WriteLine("quit");
		return 0;
	}

	/// <summary>Runs one command; returns an error to print, or null.</summary>
	public static string Run(string line)
	{
		// A null separator list splits on any whitespace, and runs of whitespace give no empty
		// words; words[0] exists because Main skips blank lines.
		string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		string command = words[0];
		string rest = string.Join(" ", words.Skip(1));
		float number;
		switch (command)
		{
			case "wait":
				if (!TryNumber(rest, out number)) return "wait needs seconds";
				Player.Wait(number);
				return null;
			case "key":
				if (rest.Length == 0) return "key needs a key";
				Player.Key(rest);
				return null;
			case "quit":
				Player.Step(Application.Quit);
				return null;
			case "click":
			case "press":
			case "release":
			case "enter":
			case "exit":
				GameObject target = Find(rest);
				if (target == null) return "no object " + rest;
				Player.Pointer(target, command);
				return null;
			case "drag":
			case "set":
				// && binds tighter than ||, so only drag needs a numeric last word: "set VSync on"
				// passes here and Set reads "on" itself, while "drag VSync x" fails.
				if (words.Length < 3 || !TryNumber(words.Last(), out number) && command == "drag") return command + " needs NAME VALUE";
				// The name is every word between the command and the value, so "set My Slider 3"
				// looks up "My Slider".
				GameObject go = Find(string.Join(" ", words.Skip(1).Take(words.Length - 2)));
				if (go == null) return "no object " + string.Join(" ", words.Skip(1).Take(words.Length - 2));
				if (command == "drag") Player.Drag(go, number);
				else return Set(go, words.Last());
				return null;
		}
		return "unknown command; " + Help;
	}

	static bool TryNumber(string s, out float value) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

	static string Set(GameObject go, string value)
	{
		float number;
		bool isNumber = TryNumber(value, out number);
		Slider slider = go.GetComponent<Slider>();
		Toggle toggle = go.GetComponent<Toggle>();
		Dropdown dropdown = go.GetComponent<Dropdown>();
		// Slider is tried first, so an object with both a Slider and a Toggle takes a number as
		// its slider value. Any value other than on, true or 1 turns a Toggle off, and a Dropdown
		// takes the number truncated, so 2.7 gives 2.
		if (slider != null && isNumber) Player.Step(() => slider.value = number);
		else if (toggle != null) Player.Step(() => toggle.isOn = value == "on" || value == "true" || value == "1");
		else if (dropdown != null && isNumber) Player.Step(() => dropdown.value = (int)number);
		else return "set needs a Slider, Toggle or Dropdown and a value";
		return null;
	}

	/// <summary>An active object by name or path, or else a Button by the text on it.</summary>
	public static GameObject Find(string name)
	{
		// GameObject.Find sees only active objects. The fallback scans every Button, inactive ones
		// included, so it filters on activeInHierarchy and compares the first Text under each
		// button exactly.
		GameObject go = GameObject.Find(name);
		if (go != null) return go;
		Button button = Resources.FindObjectsOfTypeAll(typeof(Button)).Cast<Button>()
			.FirstOrDefault(b => b.gameObject.activeInHierarchy && b.GetComponentInChildren<Text>() is Text t && t.text == name);
		return button != null ? button.gameObject : null;
	}
}
