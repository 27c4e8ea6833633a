// Stand-in for the Unity engine (camera, screen, quality, textures, renderers, cursor, audio,
// video), written from the project's own calls. Nothing is drawn or heard: each keeps the state
// that Player.Render prints.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Depth = 3 }
	public enum CursorMode { Auto }
	public enum ShadowQuality { Disable, HardOnly, All }
	public enum AnisotropicFiltering { Disable, Enable }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public bool orthographic;
		public float orthographicSize = 5f;

		/// <summary>The first enabled camera tagged MainCamera.</summary>
		public static Camera main => Player.SceneObjects(false).Where(g => g.tag == "MainCamera")
			.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
	}

	public static class Screen
	{
		internal static Resolution[] s_resolutions = new Resolution[0];
		internal static Resolution s_desktop;

		public static int width { get; private set; }
		public static int height { get; private set; }
		public static bool fullScreen { get; private set; }
		public static Resolution[] resolutions => (Resolution[])s_resolutions.Clone();
		public static Resolution currentResolution => s_desktop;

		/// <summary>Resizes the player's window (through user32): full screen fills the desktop from 0, 0.</summary>
		public static void SetResolution(int w, int h, bool full)
		{
			width = w;
			height = h;
			fullScreen = full;
			Player.GetWindowRect(Player.window, out Player.RectInt r);
			Player.MoveWindow(Player.window, full ? 0 : r.left, full ? 0 : r.top, w, h, 1);
		}
	}

	public static class QualitySettings
	{
		public static AnisotropicFiltering anisotropicFiltering;
		public static int antiAliasing;
		public static int vSyncCount;
		public static ShadowQuality shadows;
		public static int masterTextureLimit;

		internal static void Reset()
		{
			anisotropicFiltering = AnisotropicFiltering.Disable;
			antiAliasing = 0;
			vSyncCount = 0;
			shadows = ShadowQuality.Disable;
			masterTextureLimit = 0;
		}
	}

	public static class Cursor
	{
		internal static Texture2D s_texture;
		internal static Vector2 s_hotspot;

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			s_texture = texture;
			s_hotspot = hotspot;
		}

		internal static void Reset() => SetCursor(null, Vector2.zero, CursorMode.Auto);
	}

	public class Texture : Object
	{
		public virtual int width { get; }
		public virtual int height { get; }
		protected Texture(string name, int width, int height)
		{
			this.name = name;
			this.width = width;
			this.height = height;
		}
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) : base("Texture2D", width, height) { }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) : base("RenderTexture " + width + "x" + height, width, height) { }
	}

	/// <summary>A legacy movie texture: it plays, pauses and stops; the host names it and gives its size.</summary>
	public class MovieTexture : Texture
	{
		public bool loop;
		public bool isPlaying { get; private set; }
		public MovieTexture(string name, int width, int height) : base(name, width, height) { }
		public void Play() => isPlaying = true;
		public void Pause() => isPlaying = false;
		public void Stop() => isPlaying = false;
	}

	public class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture.name };
	}

	public class Font : Object
	{
		public Font(string name) { this.name = name; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
		public Texture mainTexture { get; set; }

		public Material(string name) { this.name = name; }
		public Material(Material source)
		{
			name = source.name + " (Instance)";
			mainTexture = source.mainTexture;
			m_floats = new Dictionary<string, float>(source.m_floats);
		}
		public void SetFloat(string property, float value) => m_floats[property] = value;
		internal string Floats => string.Join(" ", m_floats.Select(p => p.Key + "=" + Mathf.Format(p.Value)));
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial = new Material("Default-Material");
		[NonSerialized] Material m_instance;

		/// <summary>The renderer's own copy of the shared material, made at the first read.</summary>
		public Material material
		{
			get
			{
				if (m_instance == null) sharedMaterial = m_instance = new Material(sharedMaterial);
				return m_instance;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Color color = Color.white;
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, length = (float)lengthSamples / frequency };
	}

	/// <summary>Plays clips on the simulated clock: a clip that does not loop stops at its length.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public float time;
		[NonSerialized] bool m_playing;
		[NonSerialized] internal List<KeyValuePair<AudioClip, float>> m_oneShots = new List<KeyValuePair<AudioClip, float>>();

		public bool isPlaying => m_playing || m_oneShots.Count > 0;

		public void Play()
		{
			time = 0f;
			m_playing = clip != null;
		}

		public void Stop()
		{
			m_playing = false;
			m_oneShots.Clear();
			time = 0f;
		}

		public void PlayOneShot(AudioClip shot)
		{
			if (shot != null) m_oneShots.Add(new KeyValuePair<AudioClip, float>(shot, 0f));
		}

		internal bool playingClip => m_playing;

		void Update()
		{
			if (m_playing)
			{
				time += Time.deltaTime;
				if (time >= clip.length)
				{
					if (loop) time -= clip.length;
					else Stop();
				}
			}
			for (int i = m_oneShots.Count - 1; i >= 0; i--)
			{
				var s = m_oneShots[i];
				if (s.Value + Time.deltaTime >= s.Key.length) m_oneShots.RemoveAt(i);
				else m_oneShots[i] = new KeyValuePair<AudioClip, float>(s.Key, s.Value + Time.deltaTime);
			}
		}
	}
}

namespace UnityEngine.Video
{
	public enum VideoRenderMode { RenderTexture }

	/// <summary>A placeholder clip: a name, a number of frames, a frame rate and a size.</summary>
	public class VideoClip : Object
	{
		public ulong frameCount { get; }
		public double frameRate { get; }
		public uint width { get; }
		public uint height { get; }

		public VideoClip(string name, ulong frameCount, double frameRate, uint width, uint height)
		{
			this.name = name;
			this.frameCount = frameCount;
			this.frameRate = frameRate;
			this.width = width;
			this.height = height;
		}
	}

	/// <summary>
	/// Prepare completes on a later frame; playing advances the frame with time, raising
	/// frameReady for each new frame and loopPointReached at the end.
	/// </summary>
	public class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

		public event EventHandler prepareCompleted;
		public event EventHandler loopPointReached;
		public event FrameReadyEventHandler frameReady;

		public VideoClip clip;
		public VideoRenderMode renderMode;
		public RenderTexture targetTexture;
		public bool isLooping;
		public bool playOnAwake = true;
		[NonSerialized] long m_frame = -1;
		[NonSerialized] bool m_preparing;
		[NonSerialized] float m_time;

		public bool isPrepared { get; private set; }
		public bool isPlaying { get; private set; }
		public ulong frameCount => clip != null ? clip.frameCount : 0;
		public float frameRate => clip != null ? (float)clip.frameRate : 0f;

		public long frame
		{
			get { return m_frame; }
			set
			{
				m_frame = value;
				m_time = frameRate > 0 ? value / frameRate : 0f;
			}
		}

		public void Prepare()
		{
			if (clip != null && !isPrepared) m_preparing = true;
		}

		public void Play()
		{
			Prepare();
			isPlaying = clip != null;
		}

		public void Pause() => isPlaying = false;

		public void Stop()
		{
			isPlaying = false;
			isPrepared = false;
			m_preparing = false;
			m_frame = -1;
			m_time = 0f;
		}

		public void StepForward()
		{
			if (!isPrepared || frameCount == 0) return;
			m_frame = (m_frame + 1) % (long)frameCount;
			frameReady?.Invoke(this, m_frame);
		}

		void Update()
		{
			if (m_preparing)
			{
				m_preparing = false;
				isPrepared = clip != null;
				if (m_frame < 0) m_frame = 0;
				if (isPrepared) prepareCompleted?.Invoke(this);
				return;
			}
			if (!isPlaying || !isPrepared) return;
			m_time += Time.deltaTime;
			long f = (long)(m_time * frameRate);
			if (f >= (long)frameCount)
			{
				loopPointReached?.Invoke(this);
				if (!isLooping)
				{
					isPlaying = false;
					return;
				}
				m_time -= frameCount / frameRate;
				f %= (long)frameCount;
			}
			if (f != m_frame)
			{
				m_frame = f;
				frameReady?.Invoke(this, f);
			}
		}
	}
}
