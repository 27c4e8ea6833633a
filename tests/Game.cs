// Starts the player on a fresh scene (the example's) with a data folder of the test's own
// scripts and a fresh save folder, as the example does with its Assets.
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
	public static string Data { get; private set; }
	public static string Save { get; private set; }

	/// <summary>Writes main.txt and the other files (path, text) under Resources, then starts.</summary>
	public static void Start(string main, params string[] files)
	{
		string root = Path.Combine(Path.GetTempPath(), "game-test-" + Path.GetRandomFileName());
		Data = Path.Combine(root, "Assets");
		Save = Path.Combine(root, "save");
		Write("main", main);
		for (int i = 0; i + 1 < files.Length; i += 2) Write(files[i], files[i + 1]);
		Restart();
	}

	/// <summary>
	/// A new start of the player on the same data and save folders; as in a new process,
	/// SaveData starts empty and reads its file again.
	/// </summary>
	public static void Restart(System.Action beforeScene = null)
	{
		typeof(SaveData).GetField("_values", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
		Player.Start(Data, Save);
		beforeScene?.Invoke();
		Scene.Build();
		Player.Step();
		Player.Step();
	}

	public static void Write(string path, string text)
	{
		string file = Path.Combine(Data, "Resources", path + ".txt");
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, text.Replace("\r", ""));
	}

	public static GameObject Find(string name) => Program.Find(name);
	public static T Get<T>(string name) => FindAll(name).GetComponent<T>();

	/// <summary>An object by path from its root, active or not.</summary>
	public static GameObject FindAll(string path)
	{
		string[] parts = path.Split('/');
		foreach (GameObject r in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
			if (r.name == parts[0])
				return parts.Length == 1 ? r : r.transform.Find(string.Join("/", parts, 1, parts.Length - 1))?.gameObject;
		return null;
	}

	public static GameScriptManager Script => Get<GameScriptManager>("MainLoop");
	public static string Screen => Player.Render();

	/// <summary>An integer variable of the running script.</summary>
	public static int Var(string name)
	{
		var table = (System.Collections.Generic.Dictionary<string, int>)typeof(GameScriptManager)
			.GetField("_varsTables", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Script);
		return table.TryGetValue(name, out int v) ? v : int.MinValue;
	}
	public static void Click(string name) => Player.Pointer(Find(name), "click");
	public static void Run(params string[] commands)
	{
		foreach (string c in commands) Assert.Null(Program.Run(c));
	}
}
