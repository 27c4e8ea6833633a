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
	/// Runs before the first scene loads and turns the Unity logger off, silencing Log calls as
	/// well.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void DebugLogSetting()
	{
		UnityEngine.Debug.unityLogger.logEnabled = false;
	}
}
