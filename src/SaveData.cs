/*
 * The values live in a dictionary that Values fills lazily from the file. It is rebuilt whenever
 * persistentDataPath changes, dropping any unsaved values. SetInt and Clear change only memory
 * until Save rewrites the whole file, one line per key in dictionary order.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Integer values kept in a plain file under Application.persistentDataPath, one "key TAB value"
/// a line. Save writes the file; the first use reads it back.
/// </summary>
public static class SaveData
{
	private static Dictionary<string, int> _values = null;
	private static string _loadedPath = null;

	private static string FilePath
	{
		get { return Path.Combine(Application.persistentDataPath, "SaveData.txt"); }
	}

	// 初回（保存先が変わったとき）にファイルから読み込む
	private static Dictionary<string, int> Values
	{
		get
		{
			// A changed save path counts as a first use, so the file at the new path is read.
			if (_values == null || _loadedPath != FilePath)
			{
				_loadedPath = FilePath;
				_values = new Dictionary<string, int>();
				if (File.Exists(_loadedPath))
				{
					foreach (string line in File.ReadAllLines(_loadedPath))
					{
						string[] kv = line.Split('\t');
						int value;
						// Lines without exactly one tab, or with a value that is not an integer,
						// are skipped; when a key appears twice, the later line wins.
						if (kv.Length == 2 && int.TryParse(kv[1], out value))
						{
							_values[kv[0]] = value;
						}
					}
				}
			}
			return _values;
		}
	}

	public static void Clear()
	{
		Values.Clear();
	}

	public static void SetInt(string key, int value)
	{
		Values[key] = value;
	}

	public static int GetInt(string key, int defaultValue)
	{
		int value;
		return Values.TryGetValue(key, out value) ? value : defaultValue;
	}

	public static List<string> Keys()
	{
		return new List<string>(Values.Keys);
	}

	public static void Save()
	{
		List<string> lines = new List<string>();
		foreach (KeyValuePair<string, int> kv in Values)
		{
			lines.Add(kv.Key + "\t" + kv.Value);
		}
		// The folder is created first, so the first Save on a new machine does not fail.
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllLines(FilePath, lines);
	}
}
