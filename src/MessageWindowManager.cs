/*
 * Drives a set of message windows by index: it runs each window's Start and Update, and routes
 * show, hide, text and effect calls to the window picked by the caller. In multi-window mode it
 * reads a tab-separated resource. The first line names the columns, and a Window column picks
 * which window shows each later line. _workIndex records the window written to last. OnClick
 * advances every window when no multi file is loaded, and otherwise advances only the working
 * window, pulling the next source line once that window reports it is finished.
 * ShowMultiMessageWindow must succeed before OnClick takes the multi-file path.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MessageWindowManager : MonoBehaviour
{
	/// <summary>
	/// SetWindowEffect, ShowMessageWindow, HideMessageWindow and SplitTextOut index this directly,
	/// so callers must pass an index in range; only GetWindow and the TextOut overloads check
	/// bounds.
	/// </summary>
	public MessageWindowValueList[]	windows;

	public enum EffectStyle
	{
		Off,
		MoveToUp,
		FadeAlpha,
		MoveToUpAndHide,
		FadeAlphaHide,
	}

	/// <summary>
	/// Non-empty lines of the resource loaded by ShowMultiMessageWindow, or null when there is
	/// none; null selects the per-window path in OnClick.
	/// </summary>
	private string[] _multiSrcData;
	private int _multiSrcIndex = 0;
	/// <summary>
	/// Column that holds the target window number, or -1 when the header has no Window column, in
	/// which case every line goes to window 0.
	/// </summary>
	private int _multiWindowIndex = 0;
	/// <summary>
	/// Window written to last; in multi mode OnClick advances only this one.
	/// </summary>
	private int _workIndex = 0;

	private void Start()
	{
		// Each window caches its child components in its own Start; this must happen before the
		// hide below, because setting show to false resets effects through the cached text
		// component.
		for(int i = 0; i < windows.Length; i++)
		{
			windows[i].Start();
		}
		HideAllMessageWindows ();
	}

	private void Update()
	{
		foreach(MessageWindowValueList window in windows)
		{
			window.Update();
		}
	}

	// メッセージウインドウ list のインスタンスを取得
	public MessageWindowValueList GetWindow(int index)
	{
		if(index >= 0 && index < windows.Length)
		{
			return windows[index];
		}
		return null;
	}
	
	public void SetWindowEffect(int index, EffectStyle style, int param)
	{
		windows[index].SetWindowEffect(style, param);
	}

	public void ShowMessageWindow(int index, string file)
	{
		// The window reads its whole file first; it is shown and its first line started only if
		// the file has at least one non-empty line.
		if(windows[index].Load(file))
		{
			_workIndex = index;
			windows[index].show = true;
			windows[index].InitLine();
		}
	}

	public void HideMessageWindow(int index)
	{
		// Clears page progress before hiding; the show setter then restores effect position and
		// color.
		windows[index].Reset();
		windows[index].show = false;
	}

	public void HideAllMessageWindows()
	{
		foreach(MessageWindowValueList window in windows)
		{
			window.show = false;
		}
	}

	public void TextOut(int index, string text, EffectStyle e)
	{
		if(index < 0 || index >= windows.Length)
		{
			return;
		}
		_workIndex = index;
		windows[index].show = true;
		// A single effect replaces any earlier ones and starts at once; param 0 is passed.
		windows[index].SetWindowEffect(e, 0);
		windows[index].TextOut(text);
	}

	public class EffectStyleInfo
	{
		public EffectStyle style;
		public float delay;
		public int param;
	};
	public void TextOut(int index, string text, EffectStyleInfo[] info)
	{
		if(index < 0 || index >= windows.Length)
		{
			return;
		}
		_workIndex = index;
		windows[index].show = true;
		// The effect list is rebuilt from info in order; entries with a positive delay wait that
		// many seconds before running.
		windows[index].ClearAllEffects();
		foreach (EffectStyleInfo es in info)
		{
			windows[index].AddWindowEffect(es.style, es.param, es.delay);
		}
		windows[index].TextOut(text);
	}

	public void OnClick(string text)
	{
		if(_multiSrcData == null || _multiSrcData.Length == 0)
		{
			foreach(MessageWindowValueList window in windows)
			{
				window.NextLine();
			}
		}
		else
		{
			// NextLine first completes any typing or paging in the working window; only when it
			// reports true is the next source line routed, possibly to a different window.
			bool finished = windows[_workIndex].NextLine();
			if (finished) {
				string line = GetSrcLine();
				if (line!=null && line.Length > 0) {
					SplitTextOut (line);
				}
			}
		}
	}

	public bool ShowMultiMessageWindow(string fname)
	{
		if(Load(fname))
		{
			InitMessages();
			return true;
		}
		return false;
	}

	private bool Load(string fname)
	{
		TextAsset asset = Resources.Load (fname) as TextAsset;
		char[] splitter = new char[2] { '\r', '\n' };
		// A missing resource reads as an empty file.
		_multiSrcData = (asset == null ? string.Empty : asset.text).Split (splitter, System.StringSplitOptions.RemoveEmptyEntries);
		// An empty file is stored as null so OnClick falls back to advancing every window.
		if(_multiSrcData.Length == 0)
		{
			_multiSrcData = null;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns the next non-empty line and moves past it, or an empty string once all lines are
	/// read.
	/// </summary>
	private string GetSrcLine()
	{
		if(_multiSrcData != null)
		{
			while(_multiSrcIndex < _multiSrcData.Length)
			{
				if(string.IsNullOrEmpty(_multiSrcData[_multiSrcIndex]))
				{
					_multiSrcIndex++;
				}
				else
				{
					_multiSrcIndex++;
					return _multiSrcData[_multiSrcIndex-1];
				}
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Every window gets the same column layout, because any of them may receive a later line.
	/// </summary>
	private void SetSrcTypeAll(int num, MessageWindowValueList.SRCTYPE type)
	{
		foreach(MessageWindowValueList window in windows)
		{
			window.SetSrcType(num, type);
		}
	}

	// 区切りはタブ。SRCTYPEの定義と対応
	private void InitMessages()
	{
		if(_multiSrcData == null || _multiSrcData.Length == 0)
		{
			return;
		}
		_multiWindowIndex = -1;
		_multiSrcIndex = 0;

		string text = GetSrcLine();
		char[] splitTabs = new char[1]{ '\t' };
		string[] data = text.Split (splitTabs);
		// A single-column first line is not a header: it is shown as plain text in window 0, and
		// _multiWindowIndex stays -1.
		if (data.Length == 1)
		{
			windows[0].SetSrcType(0, MessageWindowValueList.SRCTYPE.Text);
			windows[0].SetSrcType(1, MessageWindowValueList.SRCTYPE.Terminate);
			TextOut (0, text, EffectStyle.Off);
		}
		else
		{
			// Only the first five columns get roles; for example, a header of "Name\tText\tWindow"
			// gives Name, Text and Window for columns 0 to 2 and sets _multiWindowIndex to 2.
			int max = data.Length > 5 ? 5 : data.Length;
			for(int i = 0; i < max; i++)
			{
				if(data[i] == "Text")
				{
					SetSrcTypeAll(i, MessageWindowValueList.SRCTYPE.Text);
				}
				else if(data[i] == "Name")
				{
					SetSrcTypeAll(i, MessageWindowValueList.SRCTYPE.Name);
				}
				else if(data[i] == "Face")
				{
					SetSrcTypeAll(i, MessageWindowValueList.SRCTYPE.Face);
				}
				else if(data[i] == "Window")
				{
					SetSrcTypeAll(i, MessageWindowValueList.SRCTYPE.Window);
					_multiWindowIndex = i;
				}
				else
				{
					SetSrcTypeAll(i, MessageWindowValueList.SRCTYPE.Terminate);
				}
			}
			// Slot 5 is always Terminate, so the column loop in a window's SplitTextOut stops
			// after five columns.
			SetSrcTypeAll(5, MessageWindowValueList.SRCTYPE.Terminate);
			text = GetSrcLine();
			SplitTextOut(text);
		}
	}
	
	private void SplitTextOut(string text)
	{
		char[] splitTabs = new char[1]{ '\t' };
		string[] data = text.Split (splitTabs);
		int windowIndex = 0;
		if (_multiWindowIndex >= 0 && _multiWindowIndex < data.Length) {
			// With the example header, the line "Ann\tHello\t1" goes to windows[1]; int.Parse
			// throws if the column is not an integer.
			windowIndex = int.Parse (data [_multiWindowIndex]);
		}
		_workIndex = windowIndex;
		windows[windowIndex].show = true;
		windows[windowIndex].SplitTextOut(data);
	}

}
