using System.Diagnostics;
using UnityEngine;

// Debug.Logまわり
public static class DebugLogger
{
	/// <summary>
	/// Calls are compiled out unless UNITY_EDITOR is defined.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	public static void Log(object o)
	{
		UnityEngine.Debug.Log(o);
	}

	/// <summary>
	/// Runs before the first scene loads and, outside the editor, turns the Unity logger off.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void DebugLogSetting()
	{
#if !UNITY_EDITOR
		UnityEngine.Debug.unityLogger.logEnabled = false;
#endif
	}
}
