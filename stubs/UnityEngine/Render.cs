// Stand-in for the Unity renderer: prints the "screen" as text, one line a visible thing, in
// hierarchy order. Written from what the project's scene shows.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.UI;
using UnityEngine.Video;

namespace UnityEngine
{
	public static partial class Player
	{
		/// <summary>
		/// Objects flagged HideAndDontSave print no line here, though Unity still draws them; in
		/// Unity the flag only keeps an object out of the hierarchy, out of saved scenes and out of
		/// asset unloading.
		/// </summary>
		public static string Render()
		{
			var sb = new StringBuilder();
			GetWindowRect(window, out RectInt w);
			sb.AppendLine("Screen: " + Screen.width + "x" + Screen.height + (Screen.fullScreen ? " full screen" : " windowed")
				+ ", window (" + w.left + ", " + w.top + ")-(" + w.right + ", " + w.bottom + ")"
				+ ", vSync " + QualitySettings.vSyncCount + ", antiAliasing " + QualitySettings.antiAliasing
				+ ", anisotropic " + QualitySettings.anisotropicFiltering + ", shadows " + QualitySettings.shadows
				+ ", textureLimit " + QualitySettings.masterTextureLimit);
			sb.AppendLine("Cursor: " + (Cursor.s_texture == null ? "default" : Cursor.s_texture.name + " at " + Cursor.s_hotspot));
			foreach (GameObject go in SceneObjects(false))
			{
				if (go.hideFlags == HideFlags.HideAndDontSave) continue;
				foreach (Component c in go.m_components)
				{
					string line = Describe(c);
					if (line != null) sb.AppendLine(Path(go) + ": " + line);
				}
			}
			return sb.ToString();
		}

		static string Path(GameObject go)
		{
			var names = new List<string>();
			for (Transform t = go.transform; t != null; t = t.m_parent) names.Insert(0, t.name);
			return string.Join("/", names);
		}

		static string Place(Component c)
		{
			if (c.transform is RectTransform rt) return " pos " + (Vector2)rt.position + " size " + rt.sizeDelta;
			return " pos " + c.transform.position + " rot " + c.transform.eulerAngles + " scale " + c.transform.localScale;
		}

		static string Name(Object o) => o == null ? "none" : o.name;

		static string Describe(Component c)
		{
			if (c is Behaviour b && !b.enabled && !(c is VideoPlayer)) return null;
			switch (c)
			{
				case Camera cam:
					return "Camera fov " + Mathf.Format(cam.fieldOfView) + " background " + cam.backgroundColor + " clear " + cam.clearFlags
						+ (cam.orthographic ? " orthographic size " + Mathf.Format(cam.orthographicSize) : "");
				case Graphic g when g.VertexCount() == 0:
					return null;
				case Text t:
					return "Text \"" + t.text.Replace("\n", "\\n") + "\" color " + t.color + " font " + Name(t.font) + " " + t.fontSize + Place(t);
				case Image i:
					string floats = i.m_Material != null ? i.m_Material.Floats : "";
					return "Image " + Name(i.sprite) + " color " + i.color + Place(i) + (floats.Length > 0 ? " material " + floats : "");
				case RawImage r:
					return "RawImage " + Name(r.texture) + (r.texture is MovieTexture m && m.isPlaying ? " playing" : "") + " color " + r.color + Place(r);
				case Graphic og:
					return og.GetType().Name + " color " + og.color + Place(og);
				case Button _:
					return "Button" + (Selectable.s_selected == c ? " selected" : "");
				case Toggle tg:
					return "Toggle " + (tg.isOn ? "on" : "off");
				case Slider s:
					return "Slider " + Mathf.Format(s.value) + " of " + Mathf.Format(s.minValue) + ".." + Mathf.Format(s.maxValue);
				case Dropdown d:
					return "Dropdown " + d.value + " [" + string.Join(" | ", d.options.Select(o => o.text)) + "]";
				case Renderer mr:
					Texture tex = mr.sharedMaterial.mainTexture;
					return mr.enabled ? "MeshRenderer texture " + Name(tex) + (tex is MovieTexture mt && mt.isPlaying ? " playing" : "") + Place(mr) : null;
				case AudioSource a:
					var sounds = new List<string>();
					if (a.playingClip) sounds.Add(a.clip.name + (a.loop ? " loop" : ""));
					sounds.AddRange(a.m_oneShots.Select(s => s.Key.name + " once"));
					return sounds.Count == 0 ? null : "AudioSource volume " + Mathf.Format(a.volume) + ": " + string.Join(", ", sounds);
				case VideoPlayer v:
					return v.clip == null ? null : "VideoPlayer " + v.clip.name + " frame " + v.frame + "/" + v.frameCount
						+ (v.isPlaying ? " playing" : v.isPrepared ? " prepared" : " preparing") + (v.enabled ? "" : " paused");
			}
			return null;
		}
	}
}
