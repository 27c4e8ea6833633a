using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Marks its GameObject as one to pause. pause(true) stops the other behaviours of every marked
/// object and its children (UI graphics stay on screen); pause(false) restores those it stopped.
/// </summary>
public class Pauser : MonoBehaviour
{
	private static List<Pauser> targets = new List<Pauser>();

	// ポーズ中に止めたコンポーネント
	private Behaviour[] pausedBehaviours = null;

	void Awake()
	{
		targets.Add(this);
	}

	void OnDestroy()
	{
		targets.Remove(this);
	}

	void OnPause()
	{
		if (pausedBehaviours != null)
		{
			return;
		}
		List<Behaviour> list = new List<Behaviour>();
		foreach (Behaviour b in GetComponentsInChildren<Behaviour>())
		{
			if (b.enabled && b != this && !(b is UIBehaviour))
			{
				b.enabled = false;
				list.Add(b);
			}
		}
		pausedBehaviours = list.ToArray();
	}

	void OnResume()
	{
		if (pausedBehaviours == null)
		{
			return;
		}
		foreach (Behaviour b in pausedBehaviours)
		{
			if (b)
			{
				b.enabled = true;
			}
		}
		pausedBehaviours = null;
	}

	// ポーズ(true)・再開(false)
	public static void pause(bool p)
	{
		targets.RemoveAll(t => !t);
		foreach (Pauser t in targets.ToArray())
		{
			if (p)
			{
				t.OnPause();
			}
			else
			{
				t.OnResume();
			}
		}
	}
}
