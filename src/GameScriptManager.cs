/*
 * Runs a line-based script that drives a Unity scene. Load reads the text, indexes its '*' labels
 * and tagged menu objects, and Play walks the lines from _srcIndex. Lines starting with '$' are
 * assignments handled by LetVariables; other lines are split by SplitWithQuote and dispatched by
 * DecodeFunction. Play runs synchronously until a command yields (stop, a positive wait, fade) or
 * the script ends, and Invoke, fade callbacks and choice buttons (through GotoAndPlay) resume it.
 * Numeric text goes through Parse, LexicalAnalysis and Eval, which read the same variable tables
 * that assignments fill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using DG.Tweening;

/// <summary>
/// Unity adds a MessageWindowManager to this object if none is there, so Start's GetComponent
/// fallback finds one when the field is left unassigned.
/// </summary>
[RequireComponent(typeof(MessageWindowManager))]
public class GameScriptManager : MonoBehaviour
{
	/// <summary>
	/// Parent for the choice buttons made by AddChoice; Start looks up an object named "Canvas"
	/// when this is unset.
	/// </summary>
	public GameObject canvas;
	public MessageWindowManager _messageWindowManager;
	/// <summary>
	/// Indexed by MovieBufferType: slot 0 is Single, 1 Double, 2 Serial.
	/// </summary>
	public GameObject[] moviePrefab;
	/// <summary>
	/// Every camera here is zoomed together by ZoomCameras; the first one also supplies defaultFOV.
	/// </summary>
	public List<Camera> cameras = new List<Camera>();
	/// <summary>
	/// Maps a label, including its leading '*', to its index in _srcData.
	/// </summary>
	private Dictionary<string, int> _jumpTables = new Dictionary<string, int>();
	/// <summary>
	/// Numeric script variables, keyed by the full name including the leading '$'. Values are ints
	/// because assignments round through FormuraVariables.
	/// </summary>
	private Dictionary<string, int> _varsTables = new Dictionary<string, int>();
	/// <summary>
	/// String variables; in a formula they evaluate to their length through GetVariables.
	/// </summary>
	private Dictionary<string, string> _stringTables = new Dictionary<string, string>();
	private Dictionary<string, GameObject> _objectTables = new Dictionary<string, GameObject>();
	private Dictionary<string, List<string>> _stringArrays = new Dictionary<string, List<string>>();
	/// <summary>
	/// While this list is non-empty, GotoAndPlay accepts only labels that belong to one of its
	/// choices.
	/// </summary>
	private List<ChoceData> _ChoceData = new List<ChoceData>();
	private float defaultFOV = 60.0f;
	private string _bgmKey = string.Empty;
	/// <summary>
	/// The script's non-empty lines; jumps and relative offsets count these, not the file's
	/// physical lines.
	/// </summary>
	private string [] _srcData;
	/// <summary>
	/// Index of the line Play is executing; commands that jump set it, and Play adds one after each
	/// line.
	/// </summary>
	private int _srcIndex = 0;
	/// <summary>
	/// Placeholder that Parse writes where a parenthesized group stood; Eval swaps it for the value
	/// of the matching child node.
	/// </summary>
	private const string Replaced = "#";
	/// <summary>
	/// Object passed to the last GotoAndPlay; "%this" assignments resolve to it and PlayMovie
	/// offsets movie positions by it.
	/// </summary>
	private GameObject _tempObject = null;
	private GameObject[] _menuObjects = null;
	/// <summary>
	/// A movie started with "exclusive", with a countdown of frames; once it runs out, Update stops
	/// every other movie.
	/// </summary>
	private MovieData _readyToRemoveMovies = null;
	private int _readyToRemoveCount;
	private List<MovieData> _movieData = new List<MovieData>();
	private List<ButtonData> _buttonStyles;

	/// <summary>
	/// The numeric values double as indices into moviePrefab.
	/// </summary>
	private enum MovieBufferType
	{
		Single,
		Double,
		Serial,
	}

    // Start is called before the first frame update.
    void Start()
	{
    	// Each default is filled in only when the Inspector left the field empty.
    	if( _messageWindowManager == null) {
			_messageWindowManager = gameObject.GetComponent<MessageWindowManager>();
        }
		if( canvas == null ) {
			canvas = GameObject.Find ("Canvas");
		}
		// With no prefabs assigned, slot 1 is set to null, so a Double request falls back to
		// Single in PlayMovie.
		if( moviePrefab.Length == 0 ) {
			moviePrefab = new GameObject[2];
			moviePrefab[0] = Resources.Load("prefab/EventMovie") as GameObject;
			moviePrefab[1] = null;
		}
		if( cameras.Count == 0 ) {
			Camera cam = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
			cameras.Add(cam);
		}
		// Read once here; later zooms are always relative to this value, not to the current FOV.
		defaultFOV = cameras[0].fieldOfView;
	}

	/// <summary>
	/// Returns true at once, before the script is loaded; a failed Load is only seen in that
	/// nothing plays.
	/// </summary>
	public bool StartMainScript(string fname, bool localFile)
	{
		StartCoroutine(StartMainScriptAfterFrames(fname, localFile, 1));
		return true;
	}

	private IEnumerator StartMainScriptAfterFrames(string fname, bool localFile, int waitFrames)
	{
		// Each yield return null resumes on the next frame, so Load and Play run waitFrames frames
		// later.
		for(int i=0; i < waitFrames; i++) {
			yield return null;
		}
		if(Load(fname, localFile)) {
			Play();
		}
	}

	// Update is called once per frame
	void Update()
	{
		// The countdown only decreases on frames where the exclusive movie reports IsPlay, so
		// other movies keep running until it has played for five such frames; then they are all
		// stopped, skipping the exclusive one.
		if( _readyToRemoveMovies != null ) {
			if( _readyToRemoveMovies.IsPlay() ) {
				_readyToRemoveCount--;
				if( _readyToRemoveCount <= 0 ) {
					StopMovie("all",false, _readyToRemoveMovies);
					_readyToRemoveMovies = null;
				}
			}
		}
	}

	public void EnableGameObject(GameObject obj)
	{
		obj.SetActive(true);
	}

	public void DisableGameObject(GameObject obj)
	{
		obj.SetActive(false);
	}

	public void ToggleGameObject(GameObject obj)
	{
		if(obj.activeSelf) {
			obj.SetActive(false);
		}
		else {
			obj.SetActive(true);
		}
	}

	/// <summary>
	/// Depth clear draws only over what is already rendered, while Skybox clears to the sky,
	/// depending on whether obj is active.
	/// </summary>
	public void Test_CameraModeAutoChange(GameObject obj)
	{
		if(obj.activeSelf) {
			Camera.main.clearFlags = CameraClearFlags.Depth;
		}
		else {
			Camera.main.clearFlags = CameraClearFlags.Skybox;
		}
	}

	/// <summary>
	/// Entry point for choice buttons; no source object is passed, so "%this" resolves to null
	/// afterwards.
	/// </summary>
	public void OnClick(string eventName)
	{
		GotoAndPlay(eventName, null);
	}

	/// <summary>
	/// The local file, if any, wins; an empty or missing file falls back to a TextAsset of the same
	/// name under Resources.
	/// </summary>
	public bool Load(string fname, bool localFile)
	{
		string script = string.Empty;
		if(localFile) {
			script = LoadFile(fname);
		}
		if (string.IsNullOrEmpty(script)) {
			TextAsset srcFile = Resources.Load(fname) as TextAsset;
			if (srcFile == null) {
				return false;
			}
			script = srcFile.text;
		}
		char[] separators = { '\r', '\n' };
		// RemoveEmptyEntries drops blank lines, and splitting on both '\r' and '\n' treats CRLF
		// and LF files alike.
		_srcData = script.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
		if(_srcData.Length == 0) {
			return false;
		}
		_srcIndex = 0;
		// Labels and menus are rebuilt and numeric variables cleared, but string, object and array
		// tables keep their values across loads.
		InitJumpTables();
		InitMenuObjects(false);
		_varsTables.Clear();
		StopMovie("all",false, null);
		return true;
	}

	private string LoadFile(string fname)
	{
		// The path is one folder above Application.dataPath, with ".txt" added to fname.
		string filePath = Application.dataPath + "/../" + fname + ".txt";
		if(System.IO.File.Exists(filePath))
		{
        	return System.IO.File.ReadAllText(filePath);
    	}
		return string.Empty;
	}

	// 全てのラベル名をバッファに登録.
	private int InitJumpTables()
	{
		// A label's key runs from '*' up to the first space, tab, '#', ';' or '/', so "*start #
		// intro" is stored as "*start". Defining the same key twice makes Dictionary.Add throw.
		_jumpTables.Clear();
		char[] sptab = new []{' ', '\t', '#', ';', '/'};
		for(int i = 0; i < _srcData.Length; ++i) {
			if(_srcData[i].StartsWith("*")) {
				int n = _srcData[i].IndexOfAny(sptab);
				if (n < 0) {
					_jumpTables.Add(_srcData[i], i);
				}
				else {
					_jumpTables.Add(_srcData[i].Substring(0, n), i);
				}
			}
		}
		return _jumpTables.Count;
	}

	private int FindJumpTable(string label)
	{
		if(label.StartsWith("+")) {
			label = label.Substring(1, label.Length - 1);
			int offset = FormuraVariables(label);
			return _srcIndex + offset - 1;
		}
		if(label.StartsWith("-")) {
			label = label.Substring(1, label.Length - 1);
			int offset = FormuraVariables(label);
			return _srcIndex - offset - 1;
		}
		// Bare names get the '*' prefix so "goto start" and "goto *start" find the same entry; -1
		// means no such label.
		if(label[0] != '*') {
			label = '*' + label;
		}
		int result;
		if( _jumpTables.TryGetValue(label, out result) == true){
			return result;
		}
		return -1;
	}

	private void InitMenuObjects(bool rootOnly)
	{
		List<GameObject> menus = new List<GameObject>();
		GameObject[] objs = SceneManager.GetActiveScene().GetRootGameObjects();
		foreach(GameObject obj in objs) {
			if(obj.tag == "Menu") {
				menus.Add(obj);
			}
			if(rootOnly == false) {
				for(int i = 0; i < obj.transform.childCount; i++) {
					GameObject child = obj.transform.GetChild(i).gameObject;
					if(child.tag == "Menu") {
						menus.Add(child);

					}
				}
			}
		}
		_menuObjects = menus.ToArray();
	}

	/// <summary>
	/// The returned index is the case number in DecodeFunction's switch, so inserting a name
	/// anywhere but the end shifts every later case.
	/// </summary>
	private int GetScriptFunction(string[] keys)
	{
		string[] funcs = new []{
			"stop",
			"goto",
			"if",
			"call",
			"ShowObject",
			"HideObject",
			"ShowObjects",
			"HideObjects",
			"ShowMessage",
			"TextOut", // ID, message, effect, effectValue, [ effect, effectValue ...]
			"HideMessageWindow",
			"ClearChoices",
			"Choice",
			"LoadImage",
			"SetObjectData",
			"SaveVariables",
			"LoadVariables",
			"wait",
			"zoom",
			"movie",
			"pause", // pause(1) or play(0).
			"trace",
			"bgm",
			"sound",
			"menu",
			"fade", // type[in, out], white or black, speed, delay.
			"tween",
			"position",
			"strcmp",
			"at",
			"find",
			"size",
			"font",
		};
		for(int i = 0; i < funcs.Length; i++) {
			if(keys[0] == funcs[i]) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Rounds half up: 2.5 gives 3 and -2.5 gives -2, because FloorToInt is applied after adding
	/// 0.5.
	/// </summary>
	private int FormuraVariables(string text)
	{
		double d = Eval(text);
		return Mathf.FloorToInt((float)d + 0.5f);
	}

	private double FormuraVariablesDouble(string text)
	{
		return Eval(text);
	}

	// 算術評価.
	private double Eval(string formula)
	{
		// formulaから半角スペースをすべて削除.
		List<char> formulaList = new List<char>(formula);
		// With spaces gone, "$a + 1" and "$a+1" parse the same. Tabs are not removed and
		// LexicalAnalysis skips them as non-number characters.
		formulaList.RemoveAll(x => x == ' ');
		char[] convertedFormula = formulaList.ToArray();

		// 式木構築.
		Node node = Parse(convertedFormula);

		// 木を走査する.
		return Eval(node);
	}

	// 算術評価補助メソッド. 渡された文字が数値かどうか判定.
	private bool IsNumber(char c)
	{
		// '#' counts as part of a number so the Replaced placeholder is collected into a token
		// like a literal.
		return char.IsDigit(c) || c == 'x' || c == 'X' || c=='#' || c == '.';
	}

	// 算術評価補助メソッド. argに渡されたラムダ式に従い配列の計算結果を配列に格納.
	private void Calc(List<double> numbers, List<char> os, int index, Func<double, double, double> action)
	{
		// Folds numbers[index] and numbers[index + 1] into one value and drops the operator
		// between them, so the caller must not advance index after a match.
		double num1 = numbers[index];
		double num2 = numbers[index + 1];
		numbers[index] = action(num1, num2);
		numbers.RemoveAt(index + 1);
		os.RemoveAt(index);
	}

	/// <summary>
	/// Same half-up rounding as FormuraVariables; the bitwise, logical, equality and modulo
	/// operators work on these rounded values.
	/// </summary>
	private int RoundNum(double d)
	{
		return Mathf.FloorToInt((float)d + 0.5f);
	}

	// 算術処理メソッド.
	private double Eval(Node node)
	{
		// 構文解析
		List<string> ns;
		List<char> os;
		// ns holds operand strings and os the operators between them, so ns normally has one more
		// entry than os.
		LexicalAnalysis(node.formula, out ns, out os);

		// 数値計算
		List<double> numbers = new List<double>();
		int childCnt = 0;
		for (int i = 0; i < ns.Count; i++) {
			double num = 0;
			switch(ns[i]) {
			case Replaced:
				num = Eval(node.childs[childCnt++]);
				break;
			default:
				// A token that does not parse, such as an empty one, counts as 0.
				double.TryParse(ns[i], out num);
				break;
			}
			numbers.Add(num);
		}

		// 記号処理
		// 順序は「* /(剰余を含む)」→「+ -」
		for (int i = 0; i < os.Count; ) {
			switch (os[i]) {
			case '*':
				Calc(numbers, os, i, (num1, num2) => num1 * num2);
				break;
			case '/':
				// Division by zero yields 0 instead of infinity.
				Calc(numbers, os, i, (num1, num2) => num2 == 0 ? 0 : num1 / num2);
				break;
			case '%':
				// Modulo works on rounded integers. For example, 7.4 % 2.6 becomes 7 % 3, which
				// gives 1. Modulo by zero yields 0, as division does.
				Calc(numbers, os, i, (num1, num2) => RoundNum(num2) == 0 ? 0 : RoundNum(num1) % RoundNum(num2));
				break;
			default:
				i++;
				break;
			}
		}
		for (int i = 0; i < os.Count;) {
			switch (os[i]) {
			case '+':
				Calc(numbers, os, i, (num1, num2) => num1 + num2);
				break;
			case '-':
				Calc(numbers, os, i, (num1, num2) => num1 - num2);
				break;
			default:
				i++;
				break;
			}
		}

		// 比較
		for (int i = 0; i < os.Count;) {
			switch (os[i]) {
			case '<':
				Calc(numbers, os, i, (num1, num2) => num1 < num2 ? 1 : 0);
				break;
			case '{':
				Calc(numbers, os, i, (num1, num2) => num1 <= num2 ? 1 : 0);
				break;
			case '>':
				Calc(numbers, os, i, (num1, num2) => num1 > num2 ? 1 : 0);
				break;
			case '}':
				Calc(numbers, os, i, (num1, num2) => num1 >= num2 ? 1 : 0);
				break;
			default:
				i++;
				break;
			}
		}

		// 等比較
		for (int i = 0; i < os.Count;) {
			switch (os[i]) {
			case '=':
				// Equality compares rounded values, so 2.4 == 2 is 1.
				Calc(numbers, os, i, (num1, num2) => RoundNum(num1) == RoundNum(num2) ? 1 : 0);
				break;
			case '!':
				Calc(numbers, os, i, (num1, num2) => RoundNum(num1) != RoundNum(num2) ? 1 : 0);
				break;
			default:
				i++;
				break;
			}
		}
		for (int i = 0; i < os.Count; ) {
			switch (os[i]) {
			case '&':
				Calc(numbers, os, i, (num1, num2) => RoundNum(num1) & RoundNum(num2));
				break;
			default:
				i++;
				break;
			}
		}
		for (int i = 0; i < os.Count;) {
			switch (os[i]) {
			case '^':
				Calc(numbers, os, i, (num1, num2) => RoundNum(num1) ^ RoundNum(num2));
				break;
			default:
				i++;
				break;
			}
		}
		for (int i = 0; i < os.Count;) {
			switch (os[i]) {
			case '|':
				Calc(numbers, os, i, (num1, num2) => RoundNum(num1) | RoundNum(num2));
				break;
			default:
				i++;
				break;
			}
		}
		// '[' and ']' stand for && and || after LexicalAnalysis, and are reduced last, so
		// "1<2&&3<4" gives 1.
		for (int i = 0; i < os.Count;) {
			switch (os[i]) {
			case '[':
				Calc(numbers, os, i, (num1, num2) => RoundNum(num1) != 0 && RoundNum(num2) != 0 ? 1 : 0);
				break;
			default:
				i++;
				break;
			}
		}
		for (int i = 0; i < os.Count;) {
			switch (os[i]) {
			case ']':
				Calc(numbers, os, i, (num1, num2) => RoundNum(num1) != 0 || RoundNum(num2) != 0 ? 1 : 0);
				break;
			default:
				i++;
				break;
			}
		}

		// After all passes one number is left; a formula with no operand would leave the list
		// empty.
		return numbers[0];
	}

	// 算術処理補助メソッド.
	private void LexicalAnalysis(string str, out List<string> ns, out List<char> os)
	{
		ns = new List<string>();
		os = new List<char>();
		string tmpNum = string.Empty;

		for (int i = 0; i < str.Length; ++i) {
			switch (str[i]) {
			// A variable name runs from '$' to the next operator or '#'. Its value is appended as
			// text, so with $a = 5, "$a+1" yields the tokens "5" and "1".
			case '$':
				char[] delimiterChars = {'+','-','*','/', '%', '^', '&','|', '!','=', '<', '>','#'};
				int n = str.IndexOfAny(delimiterChars, i);
				if (n < 0) {
					n = str.Length;
				}
				string v = str.Substring(i, n - i);
				tmpNum += GetVariables(v).ToString();
				if (n == str.Length) {
					ns.Add(tmpNum);
					tmpNum = string.Empty;
				}
				// Steps back one so the loop's ++i lands on the delimiter, which is then read as
				// an operator.
				i = n -1;
				break;
			case '-':
				// A '-' with nothing collected yet and a digit after it starts a negative literal,
				// so "3*-2" gives 3 and -2; after a value it is subtraction.
				if (tmpNum.Length == 0 && IsNumber(str[i + 1])) {
					tmpNum = '-'.ToString();
				} else {
					ns.Add(tmpNum);
					os.Add(str[i]);
					tmpNum = string.Empty;
				}
				break;
			case '%':
			case '*':
			case '+':
			case '/':
			case '^':
				ns.Add(tmpNum);
				os.Add(str[i]);
				tmpNum = string.Empty;
				break;
			case '&':
			case '|':
				ns.Add(tmpNum);
				// Doubled forms become the single characters '[' and ']' so each operator stays
				// one char in os.
				if (str[i + 1]== str[i]) {
					// && --> [, || --> ]
					os.Add(str[i] == '&' ? '[' : ']');
					++i;
				}
				else{
					os.Add(str[i]);
				}
				tmpNum = string.Empty;
				break;
			case '!':
			case '=':
				// These are read as the first character of "==" or "!=", so the next character is
				// skipped.
				ns.Add(tmpNum);
				os.Add(str[i]);
				++i;
				tmpNum = string.Empty;
				break;
			case '<':
			case '>':
				ns.Add(tmpNum);
				// この記号で使われる組み合わせは 1<=2 か 1>=2 の 2種類のみ.
				if (str[i + 1] == '=') {
					// <= --> { 、>= --> }で置き換え
					os.Add(str[i] == '<' ? '{' : '}');
					++i;
				}
				else{
					os.Add(str[i]);
				}
				tmpNum = string.Empty;
				break;
			case '\'':
				// A quoted character becomes its character code, so "'A'" yields 65.
				if (str[i+2] == '\'') {
					tmpNum = ((int)str[i + 1]).ToString();
					i += 2;
					if(i == str.Length - 1) {
						ns.Add(tmpNum);
						tmpNum = string.Empty;
					}
				}
				break;
			default:
				// 数値
				if (IsNumber(str[i])) {
					tmpNum += str[i];
					if (i == str.Length - 1) {
						ns.Add(tmpNum);
						tmpNum = string.Empty;
					}
				}
				break;
			}
		}
	}

	// 算術処理補助メソッド. 木を構築.
	private Node Parse(char[] c)
	{
		// Every '(' appends the placeholder to the current node and descends into a new child; ')'
		// returns to the parent. "2*(3+4)" gives a root formula "2*#" with one child "3+4", which
		// Eval turns into 2*7 = 14.
		Node root = new Node();
		Node node = root;
		for (int i = 0; i < c.Length; ++i) {
			switch (c[i]) {
			case '(':
				node.formula += Replaced;   // childsの位置を記録.
				Node newNode = new Node();
				node.Add(newNode);
				node = newNode;
				break;
			case ')':
				// 新たなノードは作らずに戻るだけ.
				node = node.parent;
				break;
			default:
				node.formula += c[i];    // formula に追加.
				break;
			}
		}
		return root;
	}

	/// <summary>
	/// Numeric variables win over strings with the same key; a string gives its length, and an
	/// unknown name gives 0.
	/// </summary>
	private int GetVariables(string v)
	{
		int var;
		if (_varsTables.TryGetValue(v, out var) == true){
			return var;
		}
		string s;
		if(_stringTables.TryGetValue(v, out s) == true) {
			return s.Length;
		}
		return 0;
	}

	/// <summary>
	/// Returns how many extra lines Play skips, which is nonzero only for an array definition.
	/// </summary>
	private int LetVariables(string line)
	{
		// Splitting on "=" also splits "==" inside the right-hand side, so rhs and a function call
		// take everything after the first "=".
		string[] keys = line.Split('=');
		if(keys.Length < 2) {
			return 0;
		}
		char[] tab = {' ', '\t' };
		string lhs = keys[0].Trim(tab);
		// A left side like "$list[]" starts an array whose items are on the following lines;
		// trimming brackets leaves "$list".
		if (lhs.EndsWith("]")) {
			char[] ct = {'[', ']', ' ', '\t' };
			string left = keys[0].Trim(ct);
			return LetArrays(left, _srcIndex);
		}
		string rhs = line.Substring(keys[0].Length + 1).Trim(tab);
		// A right side starting with a letter is a command; its flag output is stored, e.g. "$r =
		// strcmp $a $b" stores the comparison result. Commands that set no flag store 0.
		if(rhs[0]>='a' && rhs[0]<='z' || rhs[0]>='A' && rhs[0]<='Z') {
			string external = keys[1];
			for(int i = 2; i < keys.Length; i++) {
				external += "=";
				external += keys[i];
			}
			char[] tabc = {' ', '\t', ',', '#', ';'};
			string[] newkeys = SplitWithQuote(external, tabc);
			int flag = 0;
			DecodeFunction(newkeys, out flag);
			if (_varsTables.ContainsKey(lhs) == true) {
				_varsTables[lhs] = flag;
			}
			else {
				_varsTables.Add(lhs, flag);
			}
			return 0;
		}
		// "%name" stores a GameObject: "this" means _tempObject, otherwise an active object by
		// name, then FindAll's wider search.
		if(rhs.StartsWith("%")) {
			char[] tabs = {' ', '\t', '%'};
			string name = keys[1].Trim(tabs);
			GameObject find;
			if(name == "this") {
				find = _tempObject;
			}
			else {
				find = GameObject.Find(name);
			}
			if(find == null) {
				find = FindAll(name);
			}
			if (_objectTables.ContainsKey(lhs) == true) {
				_objectTables[lhs] = find;
			}
			else {
				_objectTables.Add(lhs, find);
			}
			return 0;
		}
		// Only the first token of the quoted text is stored.
		if(rhs.StartsWith("\"")) {
			char[] tabc = {' ', '\t', ',', '#', ';'};
			string[] newkeys = SplitWithQuote(rhs, tabc);
			if (_stringTables.ContainsKey(lhs) == true) {
				_stringTables[lhs] = newkeys[0];
			}
			else {
				_stringTables.Add(lhs, newkeys[0]);
			}
			return 0;
		}
		// "$s = $list[expr]" copies an array element into a string variable; the index expression
		// is evaluated, so "$list[$i+1]" works. If the array is unknown, nothing is assigned.
		if(rhs.StartsWith("$")) {
			int nc = rhs.IndexOf('[');
			if( nc > 0) {
				string s = rhs.Substring(0, nc);
				if(_stringArrays.ContainsKey(s)) {
					int length = rhs.LastIndexOf(']') - nc - 1;
					if( length > 0) {
						rhs = rhs.Substring(nc + 1, length);
					}
					else {
						rhs = rhs.Substring(nc + 1);
					}
					int index = FormuraVariables(rhs);
					string target = _stringArrays[s][index];
					if (_stringTables.ContainsKey(lhs) == true) {
						_stringTables[lhs] = target;
					}
					else {
						_stringTables.Add(lhs, target);
					}
				}
				return 0;
			}
			
			char[] tab2 = {' ', '\t', '#', '\r', '\n' };
			string[] key = rhs.Split(tab2);

			// Copies one string variable into another. A '$' name that is not a string falls
			// through to the numeric formula below.
			if(key.Length > 0 && _stringTables.ContainsKey(key[0])) {
				if (_stringTables.ContainsKey(lhs) == true) {
					_stringTables[lhs] = GetString(key[0]);
				}
				else {
					_stringTables.Add(lhs, GetString(key[0]));
				}
				return 0;
			}
		}
		// Everything else is a formula; the rounded result is stored as an int.
		int var = FormuraVariables(rhs);
		if (_varsTables.ContainsKey(lhs) == true){
			_varsTables[lhs] = var;
		}
		else {
			_varsTables.Add(lhs, var);
		}
		return 0;
	}

	/// <summary>
	/// Reads lines after the definition until one starting with ']', adding every token of each
	/// line; lines starting with '#' are skipped. An empty body keeps any earlier array under that
	/// name.
	/// </summary>
	private int LetArrays(string v, int index)
	{
		List<string> array = new List<string>();
		index++;
		for(; index < _srcData.Length; index++) {
			if(_srcData[index].Length > 0 && _srcData[index][0] == ']') {
				break;
			}
			if(_srcData[index].Length > 0 && _srcData[index][0] != '#') {
				char[] tab = {' ', '\t', ',', '#', ';'};
				string[] keys = SplitWithQuote(_srcData[index], tab);
				for( int j = 0; j < keys.Length; j++) {
					array.Add(keys[j]);
				}
			}
		}
		if(array.Count > 0) {
			if(_stringArrays.ContainsKey(v) == true) {
				_stringArrays[v] = array;
			}
			else {
				_stringArrays.Add(v, array);
			}
		}
		// The offset from the definition line to the ']' line; Play adds it and then one more, so
		// execution resumes after the ']'.
		return index - _srcIndex;
	}

	/// <summary>
	/// A missing object is ignored, so naming an unknown object in a script does nothing.
	/// </summary>
	private void ShowObject(GameObject obj, bool show)
	{
		if( obj != null) {
			obj.SetActive(show);
			return;
		}
	}

	private bool CompairChar(char c, char[] separator)
	{
		foreach(char tab in separator) {
			if(c == tab) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Splits on the given separators, keeps quoted text whole, and stops at '#' outside quotes.
	/// `TextOut 0, "Hi, you" # note` gives "TextOut", "0" and "Hi, you".
	/// </summary>
	private string[] SplitWithQuote(string text, char[] separator)
	{
		List<string> stock = new List<string>();
		int firstpos = 0, pos = 0;
		bool hitQuote = false;
		while(pos < text.Length) {
			if(hitQuote == true) {
				if(text[pos] == '\"') {
					if(pos != firstpos) {
						string src = text.Substring(firstpos, pos - firstpos);
						stock.Add(src);
					}
					else {
						// "" yields an empty token, unlike runs of separators, which yield none.
						stock.Add(string.Empty);
					}
					firstpos = pos + 1;
					pos = firstpos;
					hitQuote = false;
				}
				else {
					pos++;
				}
				continue;
			}
			// Text touching an opening quote is cut off as its own token, so a"b" gives "a" and
			// "b".
			if(text[pos] == '"') {
				if(pos != firstpos) {
					string src = text.Substring(firstpos, pos - firstpos);
					stock.Add(src);
				}
				hitQuote = true;
				firstpos = pos + 1;
				pos = firstpos;
				continue;
			}
			if(CompairChar(text[pos], separator)) {
				if(pos != firstpos) {
					string src = text.Substring(firstpos, pos - firstpos);
					stock.Add(src);
					firstpos = pos + 1;
				}
				else {
					firstpos++;
				}
				// '#' is in the separator lists passed here, so it both ends the current token and
				// ends the line.
				if(text[pos] == '#') {
					// comment.
					pos = firstpos;
					break;
				}
				pos = firstpos;
				continue;
			}
			pos++;
		}
		if(pos != firstpos) {
			string src = text.Substring(firstpos, pos - firstpos);
			stock.Add(src);
		}
		// With no tokens, the whole text is returned as one element, so keys[0] is always present
		// for GetScriptFunction.
		if(stock.Count == 0) {
			return new []{ text };
		}
		string[] result = new string[stock.Count];
		int cnt = 0;
		foreach(string s in stock) {
			result[cnt] = s;
			cnt++;
		}
		return result;
	}

	/// <summary>
	/// Destroys every button and clears the list, which lifts GotoAndPlay's choice filter, and
	/// calls Pauser.pause(false).
	/// </summary>
	private void ClearChoices ()
	{
		foreach(ChoceData ch in _ChoceData) {
			Destroy(ch._object);
		}
		_ChoceData.Clear();
		Pauser.pause(false);
	}

	// AddChoice(prefab, X, Y, "label", "menuing");
	private int AddChoice(string prefab, Vector3 pos, string label, string text)
	{
		GameObject src = Resources.Load(prefab) as GameObject;
		if( src != null) {

			GameObject button = GameObject.Instantiate(src, pos, Quaternion.identity);
			if( button != null ) {
				// worldPositionStays false keeps the prefab's local layout under the canvas;
				// localPosition then places it at the script's coordinates.
				button.transform.SetParent(canvas.transform, false);
				button.transform.localPosition = pos;
				Button btn = button.GetComponent<Button>();
				// The click jumps through OnClick, so the label must also be one GotoAndPlay
				// accepts while choices exist.
				btn.onClick.AddListener(() => OnClick(label));

				Text menuingText = button.GetComponentInChildren<Text>();
				if( menuingText != null ) {
					menuingText.text = text;
				}

				ChoceData choice = new ChoceData();
				choice._object = button;
				choice._jumpLabel = label;
				_ChoceData.Add(choice);
				// Only the first button gets selected, giving it initial focus in the UI
				// EventSystem.
				if ( _ChoceData.Count == 1 ) {
					btn.Select();
				}
			}
		}
		// When the prefab cannot be loaded, no button is made and the unchanged count is returned.
		return _ChoceData.Count;
	}

	/// <summary>
	/// Only numeric variables are written; strings, arrays and object references are not, and
	/// SaveData is cleared first.
	/// </summary>
	bool SaveVariables(string fname)
	{
		SaveData.Clear();
		List<string> keys = _varsTables.Keys.ToList();
		foreach(string s in keys) {
			SaveData.SetInt(s, _varsTables[s]);
		}
		SaveData.Save();
		
		return true;
	}

	/// <summary>
	/// Current numeric variables are cleared before reading, so with nothing saved the table ends
	/// empty and false is returned.
	/// </summary>
	bool LoadVariables(string fname)
	{
		_varsTables.Clear();
		List<string> keys = SaveData.Keys();
		if( keys.Count == 0 ) {
			return false;
		}
		foreach(string s in keys) {
			_varsTables.Add(s, SaveData.GetInt(s,0));
		}
		return true;
	}

	/// <summary>
	/// GameObject.Find sees only active objects, so this falls back to every loaded object,
	/// inactive ones included, matched by the last segment of a slash path. That is why ShowObject
	/// uses this while HideObject only needs FindGameObject.
	/// </summary>
	private GameObject FindAll(string name)
	{
		GameObject find = FindGameObject(name);
		if(find) {
			return find;
		}
		string[] multipath = name.Split('/');
		if(multipath.Length > 1){
			name = multipath[multipath.Length - 1];
		}
		GameObject[] objs = Resources.FindObjectsOfTypeAll(typeof(GameObject)) as GameObject[];
		foreach(GameObject o in objs) {
			if(o.hideFlags != HideFlags.NotEditable && o.hideFlags != HideFlags.HideAndDontSave) {
				if (o.name == name) {
					return o;
				}
			}
		}

		return null;
	}

	private void ZoomCameras (float scale, float tm)
	{
		// Scale 1 or any non-positive value restores the default; otherwise the FOV scales, so 0.5
		// with a default of 60 tweens to 30, and values above 1 widen the view.
		float nextFOV = (scale <= 0 || scale == 1) ? defaultFOV : defaultFOV * scale;
		foreach (Camera cam in cameras) {
			cam.DOFieldOfView(nextFOV, tm);
		}
	}

	/// <summary>
	/// Returns null when a movie of that name is already playing or the prefab has no
	/// ELMovieControl.
	/// </summary>
	private MovieData PlayMovie(string movieName, float x, float y, float w, float h, string intervalLabel, string frameLabel, string parent, MovieBufferType doubleBufferMode)
	{
		if( IsPlayMovie(movieName) ) {
			return null;
		}
		// Coordinates are relative to the object that triggered the jump: its anchored position
		// for UI objects, its world position otherwise.
		if( _tempObject != null) {
			RectTransform rt = _tempObject.GetComponent<RectTransform>();
			if(rt) {
				x += rt.anchoredPosition.x;
				y += rt.anchoredPosition.y;
			}
			else {
				Vector3 pos = _tempObject.transform.position;
				x += pos.x;
				y += pos.y;
			}
		}
		// With no prefab for its slot, double or serial buffering falls back to single.
		if(doubleBufferMode != MovieBufferType.Single && ((int)doubleBufferMode >= moviePrefab.Length || moviePrefab[(int)doubleBufferMode] == null)) {
			doubleBufferMode = MovieBufferType.Single;
		}
		int bufferNum = (int)doubleBufferMode;
		MovieData data = new MovieData();
		if( data.Open(this, movieName, moviePrefab[bufferNum], doubleBufferMode)) {
			if(!string.IsNullOrEmpty(parent)) {
				data.SetParent(GameObject.Find(parent));
			}
			data.Position(x, y, w, h);
			data.SetLabels(intervalLabel, frameLabel);
			data.Play();
			_movieData.Add(data);
			return data;
		}
		return null;
	}
	
	/// <summary>
	/// With "all", every movie except skipMovie that is playing or ready is stopped; with
	/// pause_only, only paused ones. List entries are removed two seconds later by CleanMovieList.
	/// </summary>
	private bool StopMovie(string movieName, bool pause_only, MovieData skipMovie)
	{
		if(movieName == "all") {
			foreach(MovieData data in _movieData) {
				if(skipMovie == null || skipMovie != data) {
					if(data.IsPlay() || data.IsReady()) {
						if(pause_only) {
							if (data.IsPause()) {
								data.Stop();
								if(_readyToRemoveMovies == data) {
									_readyToRemoveMovies = null;
								}
							}
						}
						else {
							data.Stop();
							if(_readyToRemoveMovies == data) {
								_readyToRemoveMovies = null;
							}
						}
					}
				}
			}
			// Removal is deferred, so the list is not changed inside this foreach.
			Invoke("CleanMovieList", 2);
			return true;
		}
		MovieData play = _movieData.Find(n => n.isName(movieName));
		if ( play != null && skipMovie != play ) {
			if(play.IsPlay() || play.IsReady()) {
				if(pause_only) {
					if (play.IsPause()) {
						play.Stop();
						if(_readyToRemoveMovies == play) {
							_readyToRemoveMovies = null;
						}
					}
				}
				else {
					play.Stop();
					if(_readyToRemoveMovies == play) {
						_readyToRemoveMovies = null;
					}
				}
				Invoke("CleanMovieList", 2);
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Movies that are not playing are ignored, and for one name only the first entry with it is
	/// used.
	/// </summary>
	private bool PauseMovie(string movieName, bool pause)
	{
		if(movieName == "all") {
			foreach(MovieData data in _movieData) {
				if(data.IsPlay()) {
					data.Pause(pause);
				}
			}
			return true;
		}
		MovieData play = _movieData.Find(n => n.isName(movieName));
		if ( play != null && play.IsPlay()) {
			play.Pause(pause);
			return true;
		}
		return false;
	}
	
	private bool IsPlayMovie(string movieName)
	{
		MovieData play = _movieData.Find(n => n.isName(movieName));
		if ( play != null && play.IsPlay()) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Stopped movies have been closed, so IsRemoveReady is true for them, as for any movie neither
	/// playing nor ready.
	/// </summary>
	private void CleanMovieList()
	{
		_movieData.RemoveAll(n => n.IsRemoveReady());
	}
	
	/// <summary>
	/// Returns false without jumping when the label is empty or unknown, while a wait is pending,
	/// or while choices exist and the label is none of theirs.
	/// </summary>
	public bool GotoAndPlay(string label, GameObject src)
	{
		if(string.IsNullOrEmpty(label)) {
			return false;
		}
		if(label.StartsWith("*") == false) {
			label = "*" + label;
		}
		// A pending "wait" resumes through Invoke("Play"), so jumps are refused until it fires.
		if(IsInvoking("Play") == true) {
			return false;
		}
		// The comparison uses the '*'-prefixed form, so a choice matches only if its label was
		// written with the leading '*' in the Choice command.
		if(_ChoceData.Count > 0){
			bool isChoice = false;
			foreach(ChoceData ch in _ChoceData) {
				if(ch._jumpLabel == label) {
					isChoice = true;
					break;
				}
			}
			if(isChoice == false) {
				return false;
			}
		}
		
		int skip = FindJumpTable(label);
		if(skip >= 0) {
			_tempObject = src;
			_srcIndex = skip;
			return Play();
		}
		return false;
	}

	/// <summary>
	/// A '$' name resolves first to a stored object, then to a string variable holding the object's
	/// name.
	/// </summary>
	private GameObject FindGameObject(string name)
	{
		if(name.StartsWith("$")) {
			if(_objectTables.ContainsKey(name)) {
				return _objectTables[name];
			}
			if(_stringTables.ContainsKey(name)) {
				name = _stringTables[name];
			}
		}
		return GameObject.Find(name);
	} 

	/// <summary>
	/// A '$' name gives an object's name, a string or a number as text, in that order; anything
	/// else, including an unknown variable, is returned as written.
	/// </summary>
	private string GetString(string name)
	{
		if(name.StartsWith("$")) {
			if(_objectTables.ContainsKey(name)) {
				return _objectTables[name].name;
			}
			if(_stringTables.ContainsKey(name)) {
				return _stringTables[name];
			}
			if(_varsTables.ContainsKey(name)) {
				return _varsTables[name].ToString();
			}
		}
		return name;
	}


	/// <summary>
	/// Menu objects named in keys are activated and all others deactivated, so "menu Main" shows
	/// Main alone.
	/// </summary>
	private void ExclusiveMenu(string[] keys)
	{
		foreach(GameObject obj in _menuObjects) {
			int index = Array.FindIndex(keys, s => GetString(s) == obj.name);
			if(index >= 0){
				obj.SetActive(true);
			}
			else{
				obj.SetActive(false);
			}
		}
	}

	/// <summary>
	/// "true" and "on" are accepted in any case. Anything else is true only as an integer above 0,
	/// so "off" and "false" are false.
	/// </summary>
	private bool IsStringTrue(string key)
	{
		if(key.Equals("true", System.StringComparison.OrdinalIgnoreCase)) {
			return true;
		}
		if(key.Equals("on", System.StringComparison.OrdinalIgnoreCase)) {
			return true;
		}
		int value;
		if(int.TryParse(key, out value) && value > 0) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only RectTransform targets are handled: "tween Panel RectTransform AnchorPos 0 100 0.5 false
	/// Ease OutQuad". An Ease sets the curve of the latest AnchorPos tween; the first unknown word
	/// ends parsing.
	/// </summary>
	private void RunTween(string[] keys)
	{
		GameObject obj = FindAll(keys[1]);
		if(obj == null) {
			return;
		}

		if(keys[2] == "RectTransform") {
			RectTransform rt = obj.GetComponent<RectTransform>();
			if(rt) {
				int index = 3;
				Tweener t = null;
				while(index < keys.Length) {
					if(keys[index] == "AnchorPos") {
						t = rt.DOAnchorPos(new Vector2((float)FormuraVariablesDouble(keys[index + 1]), (float)FormuraVariablesDouble(keys[index+2])), (float)FormuraVariablesDouble(keys[index + 3]), IsStringTrue(keys[index + 4]));
						index += 5;
					}
					else if(keys[index] == "Ease" && t != null) {
						Ease e = (Ease)System.Enum.Parse(typeof(Ease), keys[index + 1]);
						t.SetEase(e);
						index += 2;
					}
					else {
						break;
					}
				}
			}
			return;
		}
	}
	
	/// <summary>
	/// Mode 1 pauses every movie's VideoPlayer and steps it one frame; other modes do nothing.
	/// </summary>
	public void DebugInfo(int mode)
	{
		for(int i = 0; i < _movieData.Count; i++) {
			ELMovieControl play = _movieData[i].GetControl();
			if(play) {
				VideoPlayer vp = play.videoPlayer;	
				if(mode == 1) {
					vp.Pause();
					vp.StepForward();
				}
			}
		}
	}
	
	public void PlaySoundEffectID (int id)
	{
		ELSoundManager.Instance.PlaySoundEffectID(id);
	}
	
	public void PlaySystemSoundID (int id)
	{
		ELSoundManager.Instance.PlaySystemSoundID(id);
	}
	
	public void QuitGame()
	{
		// The quit runs half a second later through Invoke.
		Invoke("QuitApplication", 0.5f);
	}

	private void QuitApplication()
	{
		Application.Quit();
	}

	/// <summary>
	/// Returns true when a command paused the script; false means the end of the lines was reached.
	/// </summary>
	public bool Play()
	{
		while(_srcIndex < _srcData.Length) {
			// Comment lines ('#') and label lines ('*') are stepped over.
			if (_srcData[_srcIndex].Length > 0 && _srcData[_srcIndex][0] != '#' && _srcData[_srcIndex][0] != '*') {
				if (_srcData[_srcIndex].StartsWith("$")) {
					_srcIndex += LetVariables(_srcData[_srcIndex]);
				}
				else {
					char[] separator = {' ', '\t', ',', '#', ';'};
					string[] keys = SplitWithQuote(_srcData[_srcIndex], separator);
					int flag = 0;
					// Commands that return true have already advanced _srcIndex, so the increment
					// below is skipped for them.
					if (DecodeFunction (keys, out flag))				{
						return true;
					}
				}
			}
			_srcIndex++;
		}
		return false;
	}
	
	/// <summary>
	/// flag carries a value back to an assignment such as "$r = at $s 0"; commands without a result
	/// leave it 0.
	/// </summary>
	private bool DecodeFunction(string[] keys, out int flag)
	{
		flag = 0;
		int funcID = GetScriptFunction(keys);
		switch (funcID) {
		case 0:		// stop
			// Advances past "stop" so the next Play or GotoAndPlay does not stop again on the same
			// line.
			_srcIndex++;
			return true;
		case 1:		// goto
			if(keys.Length >= 2) {
				// The target may come from a string variable, so "goto $next" jumps to the label
				// it holds.
				string label = GetString(keys[1]);
				int skip = FindJumpTable(label);
				if( skip >= 0 ) {
					_srcIndex = skip;
				}
			}
			break;
		case 2:		// if
			if (keys.Length >= 4) {
				// The condition is the raw text between "if" and "goto": in "if $hp < 1 goto *end"
				// it is " $hp < 1 ", and any nonzero value takes the jump.
				int index_if = _srcData[_srcIndex].IndexOf("if");
				int index_goto = _srcData[_srcIndex].IndexOf("goto");
				string f = _srcData[_srcIndex].Substring(index_if + 2, index_goto - index_if - 2);
				if (FormuraVariables(f) != 0) {
					for (int i = 2; i < keys.Length - 1; i++) {
						if (keys [i] == "goto") {
                            string label = GetString(keys[i + 1]);
							int skip = FindJumpTable(label);
							if (skip >= 0) {
								_srcIndex = skip;
							}
							break;
						}
					}
				}
			}
			break;
		case 3:		// call
			break;
		case 4:		// ShowObject.
			if (keys.Length >= 2) {
				GameObject obj = FindAll(keys[1]);
				ShowObject(obj, true);
			}
			break;
		case 5:		// HideObject.
			if (keys.Length >= 2) {
				GameObject obj = FindGameObject(keys[1]);
				ShowObject(obj, false);
			}
			break;
		case 6:		// ShowObjects. 複数オブジェクトに対応させる
			// "ShowObjects 2 A B": the count comes first and names follow.
			if (keys.Length >= 3) {
				int n = FormuraVariables(keys[1]);
				for(int i = 0; i < n; i ++){
					GameObject obj = FindAll(keys[2+i]);
					ShowObject(obj, true);
				}
			}
			break;
		case 7:		// HideObjects.
			if (keys.Length >= 3) {
				int n = FormuraVariables(keys[1]);
				for(int i = 0; i < n; i ++){
					GameObject obj = FindGameObject(keys[2+i]);
					ShowObject(obj, false);
				}
			}
			break;
		case 8:		// ShowMessage.
			if (keys.Length >= 2) {
				_messageWindowManager.ShowMultiMessageWindow(GetString(keys[1]));
			}
			break;
		case 9:		// TextOut.
			// "TextOut id text effect Style delay ...": each effect triple is found by searching
			// again from three words after the last.
			if (keys.Length >= 3) {
				int id = FormuraVariables(keys[1]);
				int effect = Array.IndexOf(keys, "effect");

				if(effect > 0) {
					List<MessageWindowManager.EffectStyleInfo> buffer = new List<MessageWindowManager.EffectStyleInfo>();
					for( ; effect > 0; effect = Array.IndexOf(keys, "effect", effect + 3)) {
                        MessageWindowManager.EffectStyleInfo style = new MessageWindowManager.EffectStyleInfo();
						style.style = (MessageWindowManager.EffectStyle)Enum.Parse(typeof(MessageWindowManager.EffectStyle), GetString(keys[effect + 1]));
						style.param = 0;
						style.delay = (float)FormuraVariablesDouble(keys[effect + 2]);
						buffer.Add(style);
					}
					_messageWindowManager.TextOut(id, GetString(keys[2]), buffer.ToArray());
                    
                }
				else{
					MessageWindowManager.EffectStyle eff = MessageWindowManager.EffectStyle.Off;
					_messageWindowManager.TextOut(id, GetString(keys[2]), eff);
				}
			}
            break;
		case 10:	// HideMessageWindow.
			if (keys.Length >= 2) {
				int id = FormuraVariables(keys[1]);
				_messageWindowManager.HideMessageWindow(id);
			}
			break;
		case 11:	// ClearChoices.
			ClearChoices();
			break;
		case 12:	// Choice.
			// "Choice *label prefab x y text" adds a button and calls Pauser.pause(true).
			if (keys.Length >= 6) {
				float vx = (float)FormuraVariablesDouble(keys[3]);
				float vy = (float)FormuraVariablesDouble(keys[4]);
				Vector3 pos = new Vector3(vx, vy, 0);
				AddChoice(keys[2], pos, keys[1], GetString(keys[5]));
				Pauser.pause(true);
			}
			break;
		case 13:	// LoadImage.
			break;
		case 14:	// SetObjectData.
			break;
		case 15:	// SaveVariables.
			if(keys.Length >= 2) {
				SaveVariables(keys[1]);
			}
			break;
		case 16:	// LoadVariables.
			if(keys.Length >= 2) {
				LoadVariables(keys[1]);
			}
			break;
		case 17:	// wait.
			if(keys.Length >= 2) {
				float wt = (float)FormuraVariablesDouble(keys[1]);
				// A positive wait resumes through Invoke after advancing past this line; zero or
				// less goes on at once.
				if( wt > 0f ) {
					Invoke("Play", wt);
					_srcIndex++;
					return true;
				}
			}
			break;
		case 18:	// zoom.
			if (keys.Length >= 3) {
				float scale = (float)FormuraVariablesDouble(keys[1]);
				float tm = (float)FormuraVariablesDouble(keys[2]);
				ZoomCameras(scale, tm);
			}
			break;
		case 19:	// movie.
			if (keys.Length >= 3) {
				// "movie name stop", "movie name stop if pause", "movie name pause" and "movie
				// name resume" control movies; any other word plays one.
				if(keys[2] == "stop") {
					if(keys.Length >= 5 && keys[3] == "if") {
						if(keys[4] == "pause") {
							StopMovie(GetString(keys[1]), true, null);
						}
					}
					else {
						StopMovie(GetString(keys[1]), false, null);
					}
					break;
				}
				if(keys[2] == "pause") {
					PauseMovie(GetString(keys[1]), true);
					break;
				}
				if(keys[2] == "resume") {
					PauseMovie(GetString(keys[1]), false);
					break;
				}
			}
			if (keys.Length >= 2) {
				float x = 0f;
				float y = 0f;
				float w = 0f;
				float h = 0f;
				int idx_interval = Array.IndexOf(keys, "interval");
				int idx_enterframe = Array.IndexOf(keys, "enterframe");
				int idx_parent = Array.IndexOf(keys, "parent");
				int idx_exclusive = Array.IndexOf(keys, "exclusive");
				int idx_double = Array.IndexOf(keys, "double");
				int idx_serial = Array.IndexOf(keys, "serial");
				// Positional x, y, w, h are read only up to the first keyword. "movie intro 10 20
				// interval *loop" gives x 10 and y 20, with w and h left at 0.
				int end_of_param = keys.Length;
				string intervalLabel = idx_interval > 0 ? GetString(keys[idx_interval + 1]) : string.Empty;
				string frameLabel = idx_enterframe > 0 ? GetString(keys[idx_enterframe + 1]) : string.Empty;
				string parent = idx_parent > 0 ? GetString(keys[idx_parent + 1]) : string.Empty;

				if(idx_serial > 0) {
					end_of_param = idx_serial;
				}
				if(idx_double > 0 && end_of_param > idx_double) {
					end_of_param = idx_double;
				}
				if(idx_exclusive > 0 && end_of_param > idx_exclusive) {
					end_of_param = idx_exclusive;
				}
				if(idx_parent > 0 && end_of_param > idx_parent) {
					end_of_param = idx_parent;
				}
				if(idx_enterframe > 0 && end_of_param > idx_enterframe) {
					end_of_param = idx_enterframe;
				}
				if(idx_interval > 0 && end_of_param > idx_interval) {
					end_of_param = idx_interval;
				}
				if (end_of_param >= 3) {
					x = (float)FormuraVariablesDouble(keys[2]);
				}
				if (end_of_param >= 4) {
					y = (float)FormuraVariablesDouble(keys[3]);
				}
				if (end_of_param >= 5) {
					w = (float)FormuraVariablesDouble(keys[4]);
				}
				if (end_of_param >= 6) {
					h = (float)FormuraVariablesDouble(keys[5]);
				}
				MovieBufferType doubleBufferMode = MovieBufferType.Single;
				if(idx_serial > 0) {
					doubleBufferMode = MovieBufferType.Serial;

				}
				else if(idx_double > 0) {
					doubleBufferMode = MovieBufferType.Double;
				}
				MovieData data = PlayMovie(GetString(keys[1]), x, y, w, h, intervalLabel, frameLabel, parent, doubleBufferMode);
				// Stores the movie for Update, which stops all others after its five playing
				// frames.
				if(data != null && idx_exclusive > 0) {
					_readyToRemoveMovies = data;
					_readyToRemoveCount = 5;
				}
			}
			break;
		case 20:	// pause.
			if (keys.Length >= 2) {
				if(IsStringTrue(keys[1])) {
					Pauser.pause(true);
				}
				else {
					Pauser.pause(false);
				}
			}
			break;
		case 21:	// trace.
			break;
		case 22:	// bgm.
			if (keys.Length >= 2) {
				// Stopping before any bgm was played uses the key "BG".
				if(keys[1] == "stop" || keys[1] == "off") {
					if(string.IsNullOrEmpty(_bgmKey)) {
						_bgmKey = "BG";
					}
					ELSoundManager.Instance.Stop(_bgmKey);
				}
				else if (!ELSoundManager.Instance.IsPlay(keys[1])) {
					_bgmKey = keys[1];
					ELSoundManager.Instance.PlayBGM(_bgmKey);
				}
			}
			break;
		case 23:	// sound.
			if (keys.Length >= 2) {
				ELSoundManager.Instance.PlaySoundEffect(keys[1]);
			}
			break;
		case 24:	// menu.
			if (keys.Length >= 2) {
				string[] menus = new string[keys.Length - 1];
				Array.Copy(keys, 1, menus, 0, menus.Length);
				ExclusiveMenu(menus);
			}
			break;
		case 25:	// fade.
			// "fade in|out white|black time delay" or "fade clip size feather"; time defaults to 1
			// and delay to -1.
			if(keys.Length >= 3) {
				if(keys[1].Equals("clip", System.StringComparison.OrdinalIgnoreCase)) {
					if(keys.Length >= 4) {
						float size = (float)FormuraVariablesDouble(keys[2]);
						float feather = (float)FormuraVariablesDouble(keys[3]);
						FadeManager.Clip(0, 0, size, feather);
					}
					break;
				}
				float tm = (keys.Length >= 4) ? (float)FormuraVariablesDouble(keys[3]) : 1.0f;
				float dl = (keys.Length >= 5) ? (float)FormuraVariablesDouble(keys[4]) : -1f;
				FadeManager.FadeType fadeType = FadeManager.FadeType.White;
				if(keys[2].Equals("black", System.StringComparison.OrdinalIgnoreCase)) {
					fadeType = FadeManager.FadeType.Black;
				}
				if(keys[1].Equals("in", System.StringComparison.OrdinalIgnoreCase)) {
					FadeManager.FadeIn(fadeType).Duration(tm).Delay(dl).onComplete(()=>Play());
				}
				else {
					FadeManager.FadeOut(-1, fadeType).Duration(tm).Delay(dl).onComplete(()=>Play());
				}
				// The line is skipped before yielding, so the completion callback's Play continues
				// with the next line.
				_srcIndex++;
				return true;
			}
			break;
		case 26:	// tween.
			if( keys.Length >= 2) {
				RunTween(keys);
			}
			break;
		case 27:	// position.
			if( keys.Length >= 4 ) {
				GameObject obj = FindAll(keys[1]);
				if(obj != null) {
					// The z value is optional; for UI objects only x and y reach anchoredPosition.
					Vector3 pos = new Vector3((float)FormuraVariablesDouble(keys[2]), (float)FormuraVariablesDouble(keys[3]), keys.Length >= 5 ? (float)FormuraVariablesDouble(keys[4]) : 0f);
					RectTransform rt = obj.GetComponent<RectTransform>();
					if(rt) {
						rt.anchoredPosition = pos;
					}
					else {
						obj.transform.position = pos;
					}
				}
			}
			break;
		case 28:	// strcmp.
			if(keys.Length >= 3) {
				string l = GetString(keys[1]);
				string r = GetString(keys[2]);
				bool ignoreCase = false;
				if(keys.Length >= 4 && Array.IndexOf(keys, "ignoreCase") > 0) {
					ignoreCase = true;
				}
				// String.Compare gives a negative, zero or positive result; "ignoreCase" may
				// appear anywhere after the command name once four or more words are present.
				flag = string.Compare(l, r, ignoreCase);
			}
			break;
		case 29:	// at.
			if(keys.Length >= 3) {
				string l = GetString(keys[1]);
				int selector = FormuraVariables(keys[2]);
				// Stores the character code at the index, so "at $s 0" with $s = "A" gives 65.
				flag = l[selector];
			}
			break;
		case 30:	// find.
			// "find array $list value start n step m" gives the first matching index, or -1. The
			// array name is used as written, with its '$'.
			if(keys.Length >= 4 && keys[1].Equals("array", StringComparison.OrdinalIgnoreCase)) {
				flag = -1;
				if(_stringArrays.ContainsKey(keys[2])) {
					string l = GetString(keys[3]);
					int startIndex = Array.IndexOf(keys, "start");
					int start = startIndex > 0 ? FormuraVariables(keys[startIndex + 1]) : 0;
					int stepIndex = Array.IndexOf(keys, "step");
					int step = stepIndex > 0 ? FormuraVariables(keys[stepIndex + 1]) : 1;
					for(int i = start; i < _stringArrays[keys[2]].Count; i += step) {
						if(_stringArrays[keys[2]][i] == l) {
							flag = i;
							break;
						}
					}
				}
			}
			break;
		case 31:	// size.
			if( keys.Length >= 4 ) {
				GameObject obj = FindAll(keys[1]);
				if(obj != null) {
					Vector3 size = new Vector3((float)FormuraVariablesDouble(keys[2]), (float)FormuraVariablesDouble(keys[3]), 1);
					RectTransform rt = obj.GetComponent<RectTransform>();
					if(rt) {
						rt.sizeDelta = size;
					}
					else {
						obj.transform.localScale = size;
					}
				}
			}
			break;
		case 32: // font(no,defaultColor,color,alpha,face,size)
			if( keys.Length >= 2) {
				// "font index color r g b alpha a face res size n": each keyword is optional;
				// color parts are 0 to 1 as in Unity's Color.
				int index = FormuraVariables(keys[1]);
				int defaultColor = Array.IndexOf(keys, "defaultColor");
				int color = Array.IndexOf(keys, "color");
				int alpha = Array.IndexOf(keys, "alpha");
				int fonts = Array.IndexOf(keys, "face");
				int size = Array.IndexOf(keys, "size");
				MessageWindowValueList mdat = _messageWindowManager.GetWindow(index);
				if(defaultColor > 0) {
					mdat.textWindow.color = mdat.defaultColor;
				}
				if(color > 0 || alpha > 0) {
					Color c = mdat.textWindow.color;
					float r = c.r, g = c.g, b = c.b, a = c.a;
					if(color > 0) {
						r = (float)FormuraVariablesDouble(keys[color + 1]);
						g = (float)FormuraVariablesDouble(keys[color + 2]);
						b = (float)FormuraVariablesDouble(keys[color + 3]);
					}
					if(alpha > 0) {
						a = (float)FormuraVariablesDouble(keys[alpha + 1]);
					}
					mdat.textWindow.color = new Color(r, g, b, a);
				}
				if( fonts > 0) {
					Font face = Resources.Load(GetString(keys[fonts + 1])) as Font;
					if(face != null) {
						mdat.textWindow.font = face;
					}
				}
				if (size > 0) {
					mdat.textWindow.fontSize = FormuraVariables(keys[size + 1]);
				}
			}
			break;
		}
		return false;
	}

	/// <summary>
	/// A button style whose prefab and image share one source path; setting either one switches
	/// which kind it is.
	/// </summary>
	private class ButtonData
	{
		private int _id = 0;			// button set ID.
		private bool _isPrefab = false;	// button is prefab:true, image:false
		private string _src = null;		// prefab/button01 or icon/oooo
		private int _flags = 0;
		private int _width = 480;
		private int _height = 64;
		private int _fontSize = 20;
		public ButtonData() {}

		public int id{
			get {return _id;}
			set {_id = value;}
		}
		
		public string prefab{
			get {return _isPrefab ? _src : string.Empty;}
			set {_src = value; _isPrefab = true;}
		}
		
		public string image{
			get {return _isPrefab ? string.Empty : _src;}
			set {_src = value; _isPrefab = false;}
		}
		
		public int width{
			get {return _width;}
			set {_width = value;}
		}
		
		public int height{
			get {return _height;}
			set {_height = value;}
		}
		
		public int fontSize{
			get {return _fontSize;}
			set {_fontSize = value;}
		}
		
		public int flags{
			get {return _flags;}
			set {_flags = value;}
		}
		
		public bool isPrefab{get{ return _isPrefab;}}
	}

	/// <summary>
	/// Wraps one instantiated movie prefab and its ELMovieControl; once closed, every query returns
	/// false and IsRemoveReady returns true.
	/// </summary>
	private class MovieData
	{
		string _movieName = string.Empty;
		GameObject _movieObject = null;
		ELMovieControl _movieControl = null;

		public MovieData() {}

		/// <summary>
		/// The prefab must carry an ELMovieControl, otherwise the instance is destroyed and false
		/// is returned.
		/// </summary>
		public bool Open(GameScriptManager man, string movieName, GameObject prefab, MovieBufferType doubleBufferMode)
		{
			_movieObject = GameObject.Instantiate(prefab);
			if(_movieObject != null) {
				_movieControl = _movieObject.GetComponent<ELMovieControl>();
				if(_movieControl != null) {
					_movieControl.manager = man;
					_movieName = movieName;
					return true;
				}
				Destroy(_movieObject);
				_movieObject = null;
			}
			return false;
		}

		/// <summary>
		/// Clears the control's labels and clip before destroying the object and forgets the name.
		/// </summary>
		public void Close()
		{
			if( _movieObject != null ) {
				_movieControl.loopLabel = null;
				_movieControl.frameLabel = null;
				_movieControl.videoPlayer.clip = null;
			}
			Destroy(_movieObject);
			_movieControl = null;
			_movieObject = null;
			_movieName = string.Empty;
		}

		/// <summary>
		/// UI prefabs are placed by anchored position and size; other prefabs by world position
		/// with width and height as scale.
		/// </summary>
		public void Position(float x, float y, float width, float height)
		{
			if( _movieObject != null) {
				RectTransform ui = _movieObject.GetComponent<RectTransform>();
				if(ui) {
					ui.anchoredPosition = new Vector2(x, y);
					ui.sizeDelta = new Vector2(width, height);
				}
				else {
					_movieObject.transform.position = new Vector3(x, y);
					_movieObject.transform.localScale = new Vector3(width, height, 1f);
				}
			}
		}

		public void SetLabels(string loopLabel, string frameLabel)
		{
			if( _movieObject != null) {
				_movieControl.loopLabel = loopLabel;
				_movieControl.frameLabel = frameLabel;
			}
		}

		public bool isName(string n)
		{
			return n == _movieName;
		}

		public string name
		{
			get {return _movieName;}
			set {_movieName = value;}
		}
		
		public bool Play()
		{
			if( _movieControl != null) {
                if (_movieControl.PlayMovieClip(_movieName, true) == true){
					return true;
				}
			}
			return false;
		}
		
		public void Stop()
		{
			if( _movieControl != null) {
				_movieControl.StopMovieClip(false);
				Close();
			}
		}
		
		public void Pause(bool p)
		{
			if( _movieControl != null) {
				_movieControl.Pause(p);
			}
		}
		
		public bool IsPlay()
		{
			if( _movieControl != null) {
				return _movieControl.IsPlay();
			}
			return false;
		}
		
		public bool IsReady()
		{
			if( _movieControl != null) {
				return _movieControl.IsReady();
			}
			return false;
		}
		
		public bool IsPause()
		{
			if( _movieControl != null) {
				return _movieControl.IsPause();
			}
			return false;
		}
		
		public bool IsRemoveReady()
		{
			if( _movieControl != null) {
				if(IsPlay() || IsReady()) {
					return false;
				}
			}
			return true;
		}

		public ELMovieControl GetControl()
		{
			return _movieControl;
		}
		
		public void SetParent(GameObject parent)
		{
			if( _movieControl != null) {
				_movieControl.parentTransform = parent.transform;
			}
		}
	}

	// 式木のノード.
	public class Node
	{
		/// <summary>
		/// Set only through Add, so ')' in Parse can climb back to the enclosing group.
		/// </summary>
		public Node parent { get; private set; } = null;	// 親ノード.
		public string formula = string.Empty;	// ノードが保持する計算式.
		public List<Node> childs = new List<Node>();	// 子ノード.

		// 子としてノードを追加する.
		public void Add(Node node)
		{
			node.parent = this;
			childs.Add(node);
		}
	}
}
