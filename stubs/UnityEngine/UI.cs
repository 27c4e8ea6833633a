// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events
// and the text generator), written from the project's own calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
	public enum VerticalWrapMode { Truncate, Overflow }

	public struct UILineInfo
	{
		public int startCharIdx;
		public int height;
	}

	public struct TextGenerationSettings
	{
		public Vector2 generationExtents;
		public int fontSize;
		public VerticalWrapMode verticalOverflow;
	}

	/// <summary>
	/// Fixed advance of half the font size per character, line height = font size; lines wrap at
	/// the width and break at "\n". With Truncate only the lines that fit the height count.
	/// </summary>
	public class TextGenerator
	{
		List<UILineInfo> m_lines = new List<UILineInfo>();
		public int lineCount => m_lines.Count;
		public int characterCountVisible { get; private set; }
		public IList<UILineInfo> lines => m_lines;

		public bool Populate(string str, TextGenerationSettings settings)
		{
			int size = Math.Max(1, settings.fontSize);
			int perLine = Math.Max(1, (int)(settings.generationExtents.x / (size / 2f) + 0.001f));
			var starts = new List<int> { 0 };
			int col = 0;
			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] == '\n')
				{
					starts.Add(i + 1);
					col = 0;
					continue;
				}
				// Lines break at an exact character count, even mid-word, whereas Unity's text
				// generator wraps at word boundaries.
				if (col == perLine)
				{
					starts.Add(i);
					col = 0;
				}
				col++;
			}
			int fit = settings.verticalOverflow == VerticalWrapMode.Truncate ? (int)(settings.generationExtents.y / size + 0.001f) : starts.Count;
			int visible = Math.Min(starts.Count, fit);
			characterCountVisible = visible < starts.Count ? starts[visible] : str.Length;
			m_lines = starts.Take(visible).Select(s => new UILineInfo { startCharIdx = s, height = size }).ToList();
			return true;
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase { }

	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> m_calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => m_calls.Add(call);
		public void Invoke()
		{
			foreach (UnityAction a in m_calls.ToList()) a();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => m_calls.Add(call);
		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> a in m_calls.ToList()) a(arg0);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public class PointerEventData { }

	public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
	/// <summary>Builds its mesh through OnPopulateMesh; an empty mesh draws nothing.</summary>
	public class VertexHelper
	{
		public int currentVertCount { get; private set; }
		public void Clear() => currentVertCount = 0;
		internal void AddQuad() => currentVertCount += 4;
	}

	public abstract class Graphic : UIBehaviour
	{
		public Color m_Color = Color.white;
		public Material m_Material;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual Material material
		{
			// Unity returns the shared default UI material without storing it, so m_Material stays
			// null; this stub creates a new material on the first read and keeps it in m_Material.
			get { return m_Material ?? (m_Material = new Material("Default UI Material")); }
			set { m_Material = value; }
		}
		public RectTransform rectTransform => transform as RectTransform;

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			vh.AddQuad();
		}

		internal int VertexCount()
		{
			var vh = new VertexHelper();
			OnPopulateMesh(vh);
			return vh.currentVertCount;
		}
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class Text : Graphic
	{
		public string m_Text = string.Empty;
		public Font font;
		public int fontSize = 14;
		public VerticalWrapMode verticalOverflow = VerticalWrapMode.Truncate;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }

		public TextGenerationSettings GetGenerationSettings(Vector2 extents) =>
			new TextGenerationSettings { generationExtents = extents, fontSize = fontSize, verticalOverflow = verticalOverflow };

		/// <summary>One quad for each visible character.</summary>
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			var gen = new TextGenerator();
			gen.Populate(m_Text, GetGenerationSettings(rectTransform != null ? rectTransform.rect.size : new Vector2(1e6f, 1e6f)));
			for (int i = 0; i < gen.characterCountVisible; i++)
				if (!char.IsWhiteSpace(m_Text[i])) vh.AddQuad();
		}
	}

	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution = new Vector2(800, 600);
	}

	public class Selectable : UIBehaviour
	{
		internal static Selectable s_selected;
		public void Select() => s_selected = this;
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public void OnPointerClick(PointerEventData eventData)
		{
			// Unity ignores clicks from any button but the left one, and clicks on a button that
			// is not active or not interactable; this stub raises onClick on every click.
			onClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		public bool m_IsOn;

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			isOn = !isOn;
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		public float m_MinValue;
		public float m_MaxValue = 1f;
		public bool m_WholeNumbers;
		public float m_Value;

		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); } }
		public float value { get { return m_Value; } set { Set(value); } }

		// Clamped to the range, rounded when wholeNumbers; a change raises onValueChanged.
		void Set(float v)
		{
			v = Mathf.Clamp(v, m_MinValue, m_MaxValue);
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (v == m_Value) return;
			m_Value = v;
			onValueChanged.Invoke(v);
		}
	}

	public class Dropdown : Selectable
	{
		public class OptionData
		{
			public string text;
			public OptionData(string text) { this.text = text; }
		}
		public class DropdownEvent : UnityEvent<int> { }
		public DropdownEvent onValueChanged = new DropdownEvent();
		public List<OptionData> options = new List<OptionData>();
		public int m_Value;

		public int value
		{
			get { return m_Value; }
			set
			{
				int v = Math.Max(0, Math.Min(value, options.Count - 1));
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}

		public void ClearOptions()
		{
			options.Clear();
			m_Value = 0;
		}

		public void AddOptions(List<string> texts) => options.AddRange(texts.Select(t => new OptionData(t)));
	}
}
