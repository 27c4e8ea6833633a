/*
 * Holds one serializable message window's settings and its runtime state. Start caches the child
 * Text components named Text and Name and the Image named Face. It also records the default
 * position and text color that every effect is measured from. Text from a resource file or from
 * callers is split into pages that fit the text rect, and each page is shown according to
 * MessageType: all at once, character by character, or as a scrolling log. Update counts frames
 * between characters and steps the effect list, while NextLine, driven by clicks, finishes typing
 * or advances to the next page or source line. Start must run before the other members, since most
 * of them use the cached components.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[System.Serializable]
public class MessageWindowValueList
{
	[Tooltip("メッセージウインドウを指定")]
	public GameObject window;

	[Tooltip("ウインドウ種別")]
	public MessageType type;

	/// <summary>
	/// Frames between revealed characters; in PAGE_WITH_WAIT a value of 0 shows each page at once.
	/// </summary>
	[Tooltip("1文字ずつ表示するときの速度")]
	public int speed = 4;

	[Tooltip("クリック判定の範囲")]
	public ClickArea clickArea;

	[Tooltip("同一階層内で一番手前に表示するか？")]
	public bool topMost;

	public enum MessageType
	{
		PAGE_NO_WAIT,	// 全文章をクリックで送るタイプ
		PAGE_WITH_WAIT,	// 1文字ずつ表示しクリックで送るタイプ
		SCROLL,			// スクロール式（return無しで1文字ずつ表示、return入力で改行）
	}

	public enum ClickArea
	{
		FULL_SCREEN,
		WINDOW_ONLY,
		NO_CLICK,
	}

	/// <summary>
	/// Lines of the file read by Load, consumed in order through _srcIndex.
	/// </summary>
	private string[] _srcData;
	/// <summary>
	/// Pages of the current text, each sized to fill the text rect once.
	/// </summary>
	private string[] _message;
	private Text _textWindow;
	private Text _nameWindow;
	private Image _faceWindow;
	private bool _show = false;
	/// <summary>
	/// Index of the next page to take from _message.
	/// </summary>
	private int _currentLine = 0;
	private int _currentCharLength = 0;
	/// <summary>
	/// Text being revealed; in SCROLL mode later pages are appended to it.
	/// </summary>
	private string _currentText = string.Empty;
	private CanvasScaler _canvasScaler;
	/// <summary>
	/// Frames left until the next character is revealed; -1 means revealing is done or not used,
	/// and NextLine and IsFinished test for that.
	/// </summary>
	private int _currentSpeedCount = 0;
	private int _srcIndex = 0;
	/// <summary>
	/// Layout lines of the whole scrolling text, set only when it overflows the rect; _clipLines is
	/// the number that fit, or 0 when all fit.
	/// </summary>
	private IList<UILineInfo> _lineOffset = null;
	private int _clipLines = 0;
	private int _scrollTop = 0;
	/// <summary>
	/// Character index where the visible part of the scrolling text begins, the start of line
	/// _scrollTop.
	/// </summary>
	private int _scrollOffsetIndex = 0;
	/// <summary>
	/// Holds anchoredPosition when the window has a RectTransform and world position otherwise;
	/// effects offset from it and ResetEffect restores it.
	/// </summary>
	private Vector3 _defaultPosition;
	private Color _defaultColor;
	private RectTransform _rectTransform;

	/// <summary>
	/// _effectParams[0] is the total step count and [1] the current step; _delay is in seconds.
	/// </summary>
	class EffectInfo
	{
		public float _delay = 0;
		public MessageWindowManager.EffectStyle _effectStyle;
		public bool _effectActive = false;
		public int[] _effectParams = new int[4];
	}
	
	private	List<EffectInfo>		_effectInfos = new List<EffectInfo>();


    public void Start()
	{
		_currentSpeedCount = 0;
		_currentCharLength = 0;
		_canvasScaler = window.GetComponentInParent<CanvasScaler> ();
		_rectTransform = window.GetComponent<RectTransform> ();
		// 登録されたテキスト名に一致するTextコンポーネントを探す
		_textWindow = null;
		_nameWindow = null;
		Text[] texts = window.GetComponentsInChildren<Text>();
		foreach(Text text in texts)
		{
			if(text.name == "Text")
			{
				_textWindow = text;
			}
			else if(text.name == "Name")
			{
				_nameWindow = text;
			}
		}
		Image[] images = window.GetComponentsInChildren<Image>(); 
		foreach(Image image in images)
		{
			if(image.name == "Face")
			{
				_faceWindow = image;
				break;
			}
		}
		if(clickArea == ClickArea.FULL_SCREEN)
		{
			CalcClipSize();
		}
		if (_rectTransform) {
			_defaultPosition = _rectTransform.anchoredPosition;
		} else {
			_defaultPosition = window.transform.position;
		}
		// Requires a child Text named Text; a missing one leaves _textWindow null and this line
		// throws.
		_defaultColor = _textWindow.color;
		ClearAllEffects();
    }

	/// <summary>
	/// Centers the child named ClipArea and sizes it to the parent CanvasScaler's reference
	/// resolution plus 16 on each axis.
	/// </summary>
	private void CalcClipSize()
	{
		Transform[] transforms = window.GetComponentsInChildren<Transform> ();
		foreach(Transform trans in transforms)
		{
			if(trans.name == "ClipArea")
			{
				RectTransform rectTrans = (RectTransform)trans;
				rectTrans.localPosition = Vector3.zero;
				rectTrans.sizeDelta = new Vector2 (_canvasScaler.referenceResolution.x + 16f, _canvasScaler.referenceResolution.y + 16f);
				break;
			}
		}
	}

	public Text textWindow
	{
		get { return _textWindow; }
	}

	public Color defaultColor
	{
		get { return _defaultColor; }
	}

	public Vector3 defaultPosition
	{
		get { return _defaultPosition; }
	}

	public bool Load(string fname)
	{
		TextAsset asset = Resources.Load (fname) as TextAsset;
		char[] splitter = new char[2] { '\r', '\n' };
		// Resets the page counters but not _srcIndex; InitLine does that before reading.
		_srcData = asset.text.Split (splitter, System.StringSplitOptions.RemoveEmptyEntries);
		if(_srcData.Length == 0)
		{
			return false;
		}
		_currentLine = 0;
		_currentSpeedCount = 0;
		_currentCharLength = 0;
		return true;
	}

	public void SplitTextOut(string text)
	{
		char[] splitTabs = new char[1]{ '\t' };
		SplitTextOut (text.Split (splitTabs));
	}

	public void SplitTextOut(string[] data)
	{
		// _srcType[i] is read before the data.Length test, so the Terminate in slot 5 keeps i
		// below the six slots. Window columns fall through the switch and are only used by the
		// manager.
		for(int i = 0; _srcType[i] != SRCTYPE.Terminate && i < data.Length; i++)
		{
			switch(_srcType[i])
			{
			case SRCTYPE.Text:
				TextOut (data [i]);
				break;
			case SRCTYPE.Name:
				if (_nameWindow != null)
					_nameWindow.text = data [i];
				break;
			case SRCTYPE.Face:
				if (_faceWindow != null)
				{
					// A non-empty Face column names a Texture2D resource made into a sprite with
					// pivot (0,0); an empty one hides the face image.
					if (data [i].Length > 0) {
						Texture2D tex = Resources.Load (data [i]) as Texture2D;
						_faceWindow.sprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), Vector2.zero);
						_faceWindow.enabled = true;
					} else {
						_faceWindow.enabled = false;
					}
				}
				break;
			}
		}
	}

	//	「\n」の文字列は変換して改行とする
	public void TextOut(string text)
	{
		// Trailing newlines are removed so they do not make an extra empty page.
		text = text.TrimEnd(new char[]{'\n'});
		text = text.Replace (@"\n", " \n");
		// まずははウインドウサイズの制限を無し
		TextGenerator textGen = new TextGenerator();
		RectTransform rectTransform = _textWindow.GetComponent<RectTransform>();
		TextGenerationSettings genSettings = _textWindow.GetGenerationSettings(rectTransform.rect.size);
		// With the rect's own settings, lineCount is the number of lines that fit and
		// characterCountVisible is how many characters they hold.
		textGen.Populate(text, genSettings);
		int lines = textGen.lineCount;
		int clipLength = textGen.characterCountVisible;
		if (clipLength < text.Length)
		{
			// 少なくとも複数行。全行抽出してページ数を数える
			genSettings.verticalOverflow = VerticalWrapMode.Overflow;
			textGen.Populate(text, genSettings);
			int slines = textGen.lineCount;
			int pageNums = (slines + lines - 1) / lines;
			IList<UILineInfo> info = textGen.lines;
			_message = new string[pageNums];
			for(int i = 0; i < pageNums; i++)
			{
				if (i < pageNums - 1) {
					_message [i] = text.Substring (info[i * lines].startCharIdx, info[(i+1)*lines].startCharIdx - info[i*lines].startCharIdx );
				} else {
					_message [i] = text.Substring (info[i * lines].startCharIdx);
				}
			}
			_currentLine = 0;
		}
		else
		{
			// 1ページだった
			_message = new string[1];
			_message [0] = text;
			_currentLine = 0;
		}
		StartLine ();
	}

	/// <summary>
	/// Setting true brings a topMost window to the front of its siblings and refits a full-screen
	/// clip area; setting false resets effects.
	/// </summary>
	public bool show
	{
		get{ return _show; }
		set 
		{ 
			_show = value;
			if(topMost && _show)
			{
				this.window.transform.SetAsLastSibling();
			}
			this.window.SetActive(_show);
			if(_show && clickArea == ClickArea.FULL_SCREEN)
			{
				CalcClipSize();
			}
			if (!_show)
			{
				ResetEffect();
			}
		}
	}

	/// <summary>
	/// Leaves _message and _srcIndex alone, so the loaded file and pages are kept.
	/// </summary>
	public void Reset()
	{
		_currentLine = 0;
		_currentCharLength = 0;
		_currentText = string.Empty;

	}

	//	表示制御用テキストを1行づつ読み込んで、表示用テキストデータに分割する
	public void InitLine()
	{
		if(_srcData == null || _srcData.Length == 0)
		{
			return;
		}
		_srcIndex = 0;
		Reset ();
		if (effectActive)
		{
			ResetEffect();
		}

		string text = GetSrcLine();
		char[] splitTabs = new char[1]{ '\t' };
		string[] data = text.Split (splitTabs);
		if (data.Length == 1)
		{
			// Terminate in slot 1 marks plain-text mode; NextLine checks it to choose TextOut over
			// SplitTextOut for later lines.
			_srcType[0] = SRCTYPE.Text;
			_srcType[1] = SRCTYPE.Terminate;
			TextOut (text);
		}
		else
		{
			int max = data.Length > 5 ? 5 : data.Length;
			for(int i = 0; i < max; i++)
			{
				if(data[i] == "Text")
				{
					_srcType[i] = SRCTYPE.Text;
				}
				else if(data[i] == "Name")
				{
					_srcType[i] = SRCTYPE.Name;
				}
				else if(data[i] == "Face")
				{
					_srcType[i] = SRCTYPE.Face;
				}
				else if(data[i] == "Window")
				{
					_srcType[i] = SRCTYPE.Window;
				}
				else
				{
					_srcType[i] = SRCTYPE.Terminate;
				}
			}
			_srcType[5] = SRCTYPE.Terminate;
			text = GetSrcLine();
			SplitTextOut(text);
		}
	}

	public void SetSrcType(int num, SRCTYPE type)
	{
		_srcType[num] = type;
	}

	// 区切りはタブ。SRCTYPEの定義と対応
	public enum SRCTYPE
	{
		Text,
		Name,
		Face,
		Window,
		Terminate,
	};
	/// <summary>
	/// Role of each tab-separated column: five columns plus a stop slot.
	/// </summary>
	private SRCTYPE[]	_srcType = new SRCTYPE[6];

	private string GetSrcLine()
	{
		if(_srcData != null)
		{
			while(_srcIndex < _srcData.Length)
			{
				if(string.IsNullOrEmpty(_srcData[_srcIndex]))
				{
					_srcIndex++;
				}
				else
				{
					_srcIndex++;
					return _srcData[_srcIndex-1];
				}
			}
		}
		return string.Empty;
	}

	//	テキストから1行(1クリックで表示される)を抽出する
	private string GetLine()
	{
		if(_currentLine < _message.Length)
		{
			_currentLine++;
			return _message[_currentLine-1];
		}
		return string.Empty;
	}

	//	１行の表示を開始する
	public void StartLine()
	{
		if(_currentLine < _message.Length)
		{
			switch(type)
			{
			case MessageType.PAGE_NO_WAIT:
				// Shows the whole page at once; -1 tells NextLine there is no typing to finish.
				_currentCharLength = 0;
				_currentText = GetLine();
				_textWindow.text = _currentText;
				_currentSpeedCount = -1;
				break;
			case MessageType.PAGE_WITH_WAIT:
				_currentCharLength = 0;
				_currentText = GetLine();
				if (speed == 0) {
					_textWindow.text = _currentText;
					_currentSpeedCount = -1;
				} else {
					// An empty text and a count of 0 make the next Update reveal the first
					// character.
					_textWindow.text = string.Empty;
					_currentSpeedCount = 0;
				}
				break;
			case MessageType.SCROLL:
				// _currentCharLength is not reset here, so after ScrollFinish typing resumes just
				// after the text already shown and only the appended page is revealed.
				if (string.IsNullOrEmpty(_currentText))
				{
					_currentText = GetLine ();
				} else {
					if (_currentText[_currentText.Length-1] != '\n')
					{
						_currentText += "\n";
					}
					_currentText += GetLine ();
				}
				_currentText = _currentText.TrimEnd(new char[]{'\n'});
				CalcScrollOffset();
				_currentSpeedCount = 0;
				break;
			}
		} else
		{
			// Past the last page the current text is emptied.
			_currentText = string.Empty;
		}
	}

	//	ユーザー入力に従って１行の表示を完了する。1行の表示が完了している場合には次の行を表示する
	//	ラインが存在しなかった場合には trueを返す
	public bool NextLine()
	{
		// Order matters here: a hidden window ignores clicks, a finished one reports true, and a
		// click while typing only completes the page and returns false.
		if(!_show)
		{
			return false;
		}
		if(IsFinished())
		{
			return true;
		}
		if(_show && _currentText != null && _currentSpeedCount >= 0)
		{
			if(type == MessageType.PAGE_WITH_WAIT)
			{
				_textWindow.text = _currentText;
				_currentSpeedCount = -1;
				return false;
			} else if(type == MessageType.SCROLL)
			{
				ScrollFinish();
				_currentSpeedCount = -1;
				return false;
			}
		}

		// When all pages of the current source line are used, the next source line is loaded; an
		// empty result means the file has ended.
		if(_currentLine >= _message.Length)
		{
			var text = GetSrcLine();
			if(string.IsNullOrEmpty(text))
			{
				return true;
			}
			if(_srcType[1] == SRCTYPE.Terminate)
			{
				TextOut(text);
			}
			else
			{
				SplitTextOut(text);
			}
			return false;
		}
		StartLine();
		return IsFinished();
	}

	public bool IsFinished()
	{
		if(_srcData != null)
		{
			// The last source line is done once its pages are all shown and typed out.
			if(_srcIndex < _srcData.Length || _currentSpeedCount >= 0 || _message != null && _currentLine < _message.Length)
			{
				return false;
			}
			return true;
		}
		if(_message != null)
		{
			if(_currentLine <= _message.Length)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	public void Update()
	{
		if(_show && _currentText != null)
		{
			if(type == MessageType.PAGE_WITH_WAIT || type == MessageType.SCROLL)
			{
				if(_currentSpeedCount >= 0)
				{
					// After a character, the count is set to speed, so with speed 4 it runs 3, 2,
					// 1, 0 and a character appears every fourth frame; with speed 0 or 1 one
					// appears every frame.
					_currentSpeedCount--;
					if(_currentSpeedCount <= 0)
					{
						UpdateMessage();
					}
				}
			}
			// Effects still run after text has finished revealing.
			UpdateEffect();
		}
	}

	private void UpdateMessage()
	{
		if(_currentCharLength < _currentText.Length)
		{
			// タグ処理を省くためにn文字ごとの出力に変更
			if (_currentText [_currentCharLength] == '<') {
				while (_currentCharLength < _currentText.Length - 1) {
					if (_currentText [_currentCharLength] == '>') {
						_currentCharLength++;
						break;
					}
					_currentCharLength++;
				}
			}
			_currentCharLength++;
			if (type == MessageType.SCROLL) {
				ClipMessageScroll ();
			} else {
				ClipMessagePage ();
			}
			_currentSpeedCount = speed;
		} else
		{
			// Once everything is revealed, the count drops to -1 so Update stops revealing;
			// scrolling text also snaps to its final view.
			_currentSpeedCount = -1;
			if(type == MessageType.SCROLL)
			{
				ScrollFinish();
			}
		}
	}

	private void ClipMessagePage()
	{
		string text = _currentText.Substring (0, _currentCharLength);
		_textWindow.text = text;
	}
	
	private void ClipMessageScroll()
	{
		if (_clipLines > 0) {
			int nextLine = _clipLines + _scrollTop;
			if (nextLine < _lineOffset.Count) {
				if (_currentCharLength > _lineOffset [nextLine].startCharIdx) {
					_scrollTop++;
					_scrollOffsetIndex = _lineOffset [_scrollTop].startCharIdx;
				}
			}
		}
		string text = _currentText.Substring (_scrollOffsetIndex, _currentCharLength - _scrollOffsetIndex);
		_textWindow.text = text;
	}

	private void ScrollFinish()
	{
		if (_clipLines > 0) {
			// Jumps to the last _clipLines lines. The lines above are then cut from _currentText,
			// so later pages append to the visible text only.
			_scrollTop = _lineOffset.Count - _clipLines;
			_scrollOffsetIndex = _lineOffset [_scrollTop].startCharIdx;
		}
		_currentText = _currentText.Substring (_scrollOffsetIndex, _currentText.Length - _scrollOffsetIndex);
		_textWindow.text = _currentText;
		_scrollOffsetIndex = 0;
		_scrollTop = 0;
		_currentCharLength = _currentText.Length;
	}

	private void CalcScrollOffset()
	{
		TextGenerator textGen = new TextGenerator();
		RectTransform rectTransform = _textWindow.GetComponent<RectTransform>();
		TextGenerationSettings genSettings = _textWindow.GetGenerationSettings(rectTransform.rect.size);
		// Truncate first measures how much fits; if the text overflows, the lines that fit become
		// _clipLines and an Overflow pass records every line's start.
		genSettings.verticalOverflow = VerticalWrapMode.Truncate;
		textGen.Populate(_currentText, genSettings);
		int clipLength = textGen.characterCountVisible;
		if (clipLength < _currentText.Length)
		{
			_clipLines = textGen.lineCount;
			genSettings.verticalOverflow = VerticalWrapMode.Overflow;
			textGen.Populate(_currentText, genSettings);
			_lineOffset = textGen.lines;
		}
		else
		{
			_clipLines = 0;
		}
		_scrollTop = 0;
		_scrollOffsetIndex = 0;
	}

	/// <summary>
	/// Leaves position and color as they are; ResetEffect restores them.
	/// </summary>
	public void ClearAllEffects()
	{
		_effectInfos.Clear ();
	}


	/// <summary>
	/// True while any effect not yet switched to Off is running or still waiting out its delay;
	/// finished effects turn themselves Off.
	/// </summary>
	public bool effectActive
	{
		get
		{
			if (_effectInfos.Count > 0)
			{
				foreach(EffectInfo info in _effectInfos)
				{
					if (info._effectStyle != MessageWindowManager.EffectStyle.Off) {
						if (info._effectActive || info._delay > 0) {
							return true;
						}
					}
				}
			}
			return false;
		}
	}
	/// <summary>
	/// Replaces all effects with one that starts at once, or with none for Off.
	/// </summary>
	public void SetWindowEffect(MessageWindowManager.EffectStyle style, int param)
	{
		ClearAllEffects ();
		if (style != MessageWindowManager.EffectStyle.Off)
		{
			AddWindowEffect(style, param, -1);
		}
	}

	//	return value is count of effects
	public int AddWindowEffect(MessageWindowManager.EffectStyle style, int param, float delay)
	{
		EffectInfo info = new EffectInfo();
		info._effectStyle = style;
		// For all four non-Off styles, slot 0 is overwritten with 32 below, so each of them runs
		// 32 frames.
		info._effectParams [0] = param;

		// A delay of zero or less starts the effect now; otherwise UpdateEffect counts the delay
		// down by Time.deltaTime.
		if (delay <= 0.0f)
		{
			info._delay = 0;
			info._effectActive = true;
		} 
		else
		{
			info._delay = delay;
			info._effectActive = false;
		}
		switch(style)
		{
		case MessageWindowManager.EffectStyle.MoveToUp:
			info._effectParams [0] = 32;	// 移動ピクセル数
			info._effectParams [1] = info._effectParams [0];
			// An effect that starts now is placed 32 below its rest point and made transparent at
			// once, so the first frame does not show the text at rest; a delayed one is not moved
			// until it starts.
			if (info._effectActive)
			{
				if (_rectTransform) {
					Vector2 basePos = new Vector2 (_defaultPosition.x, _defaultPosition.y - info._effectParams [1]);
					_rectTransform.anchoredPosition = basePos;
				} else {
					Vector3 basePos = new Vector3 (_defaultPosition.x, _defaultPosition.y - info._effectParams [1], _defaultPosition.z);
					this.window.transform.position = basePos;
				}
				_textWindow.color = Color.clear;
			}
			break;
		case MessageWindowManager.EffectStyle.MoveToUpAndHide:
			info._effectParams [0] = 32;	// 移動ピクセル数
			// The hide styles count up from 0 toward 32 instead of down.
			info._effectParams [1] = 0;
			break;
		case MessageWindowManager.EffectStyle.FadeAlpha:
			info._effectParams [0] = 32;	// フレーム数
			info._effectParams [1] = info._effectParams [0];
			if (info._effectActive)
			{
				_textWindow.color = Color.clear;
			}
			break;
		case MessageWindowManager.EffectStyle.FadeAlphaHide:
			info._effectParams [0] = 32;	// フレーム数
			info._effectParams [1] = 0;
			break;
		}
		_effectInfos.Add (info);
		return _effectInfos.Count;
	}

	/// <summary>
	/// Each effect advances one step per frame; effects are applied in list order, so a later one
	/// overwrites position or color set by an earlier one in the same frame.
	/// </summary>
	void UpdateEffect()
	{
		foreach (EffectInfo info in _effectInfos)
		{
			if (info._effectStyle == MessageWindowManager.EffectStyle.Off) {
				continue;
			}
			if (!info._effectActive && info._delay > 0.0f)
			{
				info._delay -= Time.deltaTime;
				if (info._delay <= 0)
				{
					info._effectActive = true;
				}
			}
			if (info._effectActive) {
				switch (info._effectStyle) {
				case MessageWindowManager.EffectStyle.MoveToUp:
					if (info._effectParams [1] > 0) {
						// For example, after the first step the current step is 31, so the window
						// sits 31 below its rest point with alpha 1 - 31/32.
						info._effectParams [1]--;
						if (_rectTransform) {
							Vector2 basePos = new Vector2 (_defaultPosition.x, _defaultPosition.y - info._effectParams [1]);
							_rectTransform.anchoredPosition = basePos;
						} else {
							Vector3 basePos = new Vector3 (_defaultPosition.x, _defaultPosition.y - info._effectParams [1], _defaultPosition.z);
							this.window.transform.position = basePos;
						}
						float alpha = 1.0f - (float)info._effectParams [1] / info._effectParams [0];
						_textWindow.color = new Color (_defaultColor.r, _defaultColor.g, _defaultColor.b, alpha);
					} else {
						info._effectStyle = MessageWindowManager.EffectStyle.Off;
						_textWindow.color = _defaultColor;
					}
					break;

				case MessageWindowManager.EffectStyle.MoveToUpAndHide:
					// Rises one unit per frame above the default position while fading out; it
					// stays raised and clear until ResetEffect.
					if (info._effectParams [1] < info._effectParams [0]) {
						info._effectParams [1]++;
						if (_rectTransform) {
							Vector2 basePos = new Vector2 (_defaultPosition.x, _defaultPosition.y + info._effectParams [1]);
							_rectTransform.anchoredPosition = basePos;
						} else {
							Vector3 basePos = new Vector3 (_defaultPosition.x, _defaultPosition.y + info._effectParams [1], _defaultPosition.z);
							this.window.transform.position = basePos;
						}
						float alpha = 1.0f - (float)info._effectParams [1] / info._effectParams [0];
						_textWindow.color = new Color (_defaultColor.r, _defaultColor.g, _defaultColor.b, alpha);
					} else {
						info._effectStyle = MessageWindowManager.EffectStyle.Off;
						_textWindow.color = Color.clear;
					}
					break;

				case MessageWindowManager.EffectStyle.FadeAlpha:
				case MessageWindowManager.EffectStyle.FadeAlphaHide:
					// The MoveToUp fades without the move: FadeAlpha counts down to the default
					// color, FadeAlphaHide counts up to clear.
					bool hide = info._effectStyle == MessageWindowManager.EffectStyle.FadeAlphaHide;
					if (hide ? info._effectParams [1] < info._effectParams [0] : info._effectParams [1] > 0) {
						info._effectParams [1] += hide ? 1 : -1;
						// With 32 steps, a current step of 8 gives alpha 0.75.
						float fade = 1.0f - (float)info._effectParams [1] / info._effectParams [0];
						_textWindow.color = new Color (_defaultColor.r, _defaultColor.g, _defaultColor.b, fade);
					} else {
						info._effectStyle = MessageWindowManager.EffectStyle.Off;
						_textWindow.color = hide ? Color.clear : _defaultColor;
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Runs on hide and in InitLine, putting the window back at its default position and color with
	/// no effects left.
	/// </summary>
	public void ResetEffect()
	{
		if (_rectTransform) {
			_rectTransform.anchoredPosition = _defaultPosition;
		} else {
			this.window.transform.position = _defaultPosition;
		}
		ClearAllEffects ();
		_textWindow.color = _defaultColor;
	}
}
