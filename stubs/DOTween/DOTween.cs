// Stand-in for DOTween (DG.Tweening), written from the project's own calls: tweens and sequences
// driven each frame by a hidden component's Update, on the Unity stand-in's simulated time.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
	public enum LogBehaviour { ErrorsOnly }
	public enum LoopType { Restart, Yoyo }
	public enum RotateMode { Fast }
	public enum Ease
	{
		Unset, Linear,
		InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
		InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
		InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
		InBounce, OutBounce, InOutBounce,
	}

	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public abstract class Tween
	{
		internal float duration;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = DOTween.defaultEaseType;
		internal bool relative;
		internal bool started;
		internal int createdFrame;
		float m_position;

		/// <summary>The length of all loops (endless is infinity).</summary>
		public float Duration() => loops < 0 ? float.PositiveInfinity : duration * loops;

		internal abstract void Startup();
		internal abstract void Goto(float loopTime);
		internal virtual bool Dead => false;

		/// <summary>Moves to a time on the whole timeline (loops included); true once it has ended.</summary>
		internal bool SetPosition(float position)
		{
			float total = Duration();
			bool done = position >= total;
			m_position = done ? total : position;
			if (duration <= 0f)
			{
				Goto(0f);
				return done;
			}
			int loop = done ? loops - 1 : (int)(m_position / duration);
			float local = done ? duration : m_position - loop * duration;
			if (loopType == LoopType.Yoyo && loop % 2 == 1) local = duration - local;
			Goto(local);
			return done;
		}

		internal bool Advance(float dt) => SetPosition(m_position + dt);
	}

	/// <summary>Tweens a value between its start (read when it starts) and its end.</summary>
	public sealed class Tweener : Tween
	{
		readonly UnityEngine.Object m_target;
		readonly Func<Vector3> m_get;
		readonly Action<Vector3> m_set;
		readonly Vector3 m_end;
		internal bool snapping;
		internal bool angles;
		Vector3 m_from, m_to;

		internal Tweener(UnityEngine.Object target, Func<Vector3> get, Action<Vector3> set, Vector3 endValue, float duration)
		{
			m_target = target;
			m_get = get;
			m_set = set;
			m_end = endValue;
			this.duration = duration;
		}

		internal override bool Dead => !ReferenceEquals(m_target, null) && !m_target;

		internal override void Startup()
		{
			m_from = m_get();
			m_to = relative ? m_from + m_end : m_end;
			if (angles)
			{
				// The shortest way round on each axis.
				Vector3 d = m_to - m_from;
				m_to = m_from + new Vector3(Shortest(d.x), Shortest(d.y), Shortest(d.z));
			}
		}

		static float Shortest(float a) => ((a % 360f) + 540f) % 360f - 180f;

		internal override void Goto(float loopTime)
		{
			float t = duration > 0f ? Easing.Evaluate(ease, loopTime / duration) : 1f;
			Vector3 v = Vector3.LerpUnclamped(m_from, m_to, t);
			if (snapping) v = new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
			m_set(v);
		}
	}

	/// <summary>Its tweens on one timeline, each at its own start time.</summary>
	public sealed class Sequence : Tween
	{
		readonly List<KeyValuePair<float, Tween>> m_items = new List<KeyValuePair<float, Tween>>();
		float m_lastStart;

		internal Sequence()
		{
			ease = Ease.Linear;
		}

		public Sequence Append(Tween t)
		{
			m_lastStart = duration;
			return Insert(duration, t);
		}

		public Sequence Join(Tween t) => Insert(m_lastStart, t);

		public Sequence Insert(float atPosition, Tween t)
		{
			DOTween.s_tweens.Remove(t);
			m_items.Add(new KeyValuePair<float, Tween>(atPosition, t));
			duration = Math.Max(duration, atPosition + t.Duration());
			return this;
		}

		internal override void Startup()
		{
			foreach (var item in m_items) item.Value.Startup();
		}

		internal override void Goto(float loopTime)
		{
			foreach (var item in m_items)
				item.Value.SetPosition(Math.Max(0f, loopTime - item.Key));
		}
	}

	public static class DOTween
	{
		public static Ease defaultEaseType = Ease.OutQuad;
		internal static List<Tween> s_tweens = new List<Tween>();
		static DOTweenComponent s_component;

		/// <summary>
		/// The three arguments are ignored here and nothing is returned, unlike DOTween, whose Init
		/// applies recycling, safe mode and log behaviour and returns a settings object.
		/// </summary>
		public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) => Driver();

		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
			Add(new Tweener(null, () => getter(), v => setter(v), endValue, duration));

		public static Sequence Sequence() => Add(new Sequence());

		internal static T Add<T>(T t) where T : Tween
		{
			Driver();
			t.createdFrame = Time.frameCount;
			s_tweens.Add(t);
			return t;
		}

		// The hidden object whose Update drives every tween; a new scene gets a new one.
		static void Driver()
		{
			if (s_component) return;
			s_tweens.Clear();
			var go = new GameObject("[DOTween]");
			go.hideFlags = HideFlags.HideAndDontSave;
			s_component = go.AddComponent<DOTweenComponent>();
		}

		/// <summary>A tween starts on the frame after it was made and advances by Time.deltaTime.</summary>
		internal static void Update()
		{
			foreach (Tween t in s_tweens.ToList())
			{
				if (t.createdFrame >= Time.frameCount) continue;
				if (t.Dead)
				{
					s_tweens.Remove(t);
					continue;
				}
				if (!t.started)
				{
					t.started = true;
					t.Startup();
				}
				if (t.Advance(Time.deltaTime)) s_tweens.Remove(t);
			}
		}
	}

	public class DOTweenComponent : MonoBehaviour
	{
		void Update() => DOTween.Update();
	}

	static class Easing
	{
		/// <summary>Linear, or the In, Out and InOut forms of each family; 0 and 1 are exact.</summary>
		internal static float Evaluate(Ease ease, float t)
		{
			if (t <= 0f) return 0f;
			if (t >= 1f) return 1f;
			if (ease == Ease.Unset) ease = DOTween.defaultEaseType;
			string name = ease.ToString();
			if (name == "Linear") return t;
			if (name.StartsWith("InOut"))
			{
				string family = name.Substring(5);
				return t < 0.5f ? In(family, t * 2f) / 2f : 1f - In(family, 2f - t * 2f) / 2f;
			}
			if (name.StartsWith("Out")) return 1f - In(name.Substring(3), 1f - t);
			return In(name.Substring(2), t);
		}

		static float In(string family, float t)
		{
			switch (family)
			{
				case "Sine": return 1f - (float)Math.Cos(t * Math.PI / 2);
				case "Quad": return t * t;
				case "Cubic": return t * t * t;
				case "Quart": return t * t * t * t;
				case "Quint": return t * t * t * t * t;
				case "Expo": return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
				case "Circ": return 1f - (float)Math.Sqrt(1 - t * t);
				case "Back": return t * t * (2.70158f * t - 1.70158f);
				case "Elastic": return t <= 0f || t >= 1f ? t : -(float)(Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1.075) * 2 * Math.PI / 0.3));
				case "Bounce": return 1f - OutBounce(1f - t);
			}
			return t;
		}

		static float OutBounce(float t)
		{
			if (t < 1 / 2.75f) return 7.5625f * t * t;
			if (t < 2 / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
			if (t < 2.5 / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
			return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
		}
	}

	public static class ShortcutExtensions
	{
		static Tweener Axis(Transform t, float end, float duration, Func<Vector3, float> read, Func<Vector3, float, Vector3> write, bool scale = false)
		{
			return DOTween.Add(new Tweener(t, () => new Vector3(read(scale ? t.localScale : t.position), 0, 0), v =>
			{
				if (scale) t.localScale = write(t.localScale, v.x);
				else t.position = write(t.position, v.x);
			}, new Vector3(end, 0, 0), duration));
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
			DOTween.Add(new Tweener(target, () => target.position, v => target.position = v, endValue, duration));

		/// <summary>
		/// DOTween's DOMoveX and DOMoveY also take an optional snapping flag; these take none and
		/// never round.
		/// </summary>
		public static Tweener DOMoveX(this Transform target, float endValue, float duration) =>
			Axis(target, endValue, duration, p => p.x, (p, x) => new Vector3(x, p.y, p.z));

		public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
			Axis(target, endValue, duration, p => p.y, (p, y) => new Vector3(p.x, y, p.z));

		public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
			Axis(target, endValue, duration, s => s.y, (s, y) => new Vector3(s.x, y, s.z), true);

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
			DOTween.Add(new Tweener(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration) { angles = mode == RotateMode.Fast });

		public static Tweener DOFieldOfView(this Camera target, float endValue, float duration) =>
			DOTween.Add(new Tweener(target, () => new Vector3(target.fieldOfView, 0, 0), v => target.fieldOfView = v.x, new Vector3(endValue, 0, 0), duration));

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
			DOTween.Add(new Tweener(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration) { snapping = snapping });
	}

	public static class TweenSettingsExtensions
	{
		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
		{
			t.relative = isRelative;
			return t;
		}

		/// <summary>loops -1 is endless.</summary>
		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			t.loops = loops;
			t.loopType = loopType;
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}
	}
}
