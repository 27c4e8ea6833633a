/*
 * Keeps one persistent instance that loads display, quality and sound settings from PlayerPrefs,
 * pushes them to Screen, QualitySettings and the main camera, and writes them back when the UI
 * changes them. Awake keeps the first instance alive across scenes, loads the settings, then
 * builds the filtered resolution list; a later duplicate only reapplies the surviving instance's
 * settings and destroys itself. The public inspector fields are defaults only, while the private
 * underscore fields hold the live values. Those live values are changed by LoadSettings,
 * ResetDefaultSettings and the UI callbacks, and the callbacks then call SaveSettings and
 * ApplySettings. On Windows, user32 calls can shrink a windowed window to fit the primary
 * monitor's work area.
 */
using System.Collections.Generic;

using System.Runtime.InteropServices;
using System.Linq;

using UnityEngine;

using DG.Tweening;

// コンフィグレーションに関する管理
public class ConfigrationManager : SingletonMonoBehaviour<ConfigrationManager>, ISetupBoolUI, ISetupStringIDUI, ISetupFloatUI
{
	// マスター音量
	public enum VolumeType
	{
		/// <summary>
		/// Values 0 to 4 index _soundVolumes and the SoundVolume0 to SoundVolume4 pref keys;
		/// Default is the channel count, not a channel.
		/// </summary>
		SoundEffect = 0,
		BGM,
		Voice,
		System,
		Master,
		Default
	};

	// スクリーンモード
	public enum ScreenMode
	{
		/// <summary>
		/// Stored as an int under the pref key FullScreenMode, so the values must stay 0 and 1.
		/// </summary>
		Windowed = 0,		// UnityEngine.FullScreenMode.Windowed
		/// <summary>
		/// FullScreen is the only value that ApplySettings passes to Screen.SetResolution as
		/// fullscreen.
		/// </summary>
		FullScreen
	};

	// 解像度制限
	public enum RESOLUTIONLIMIT
	{
		/// <summary>
		/// The chosen limit filters the resolution list in CheckResolution; the Res entries accept
		/// an aspect band rather than an exact ratio.
		/// </summary>
		NoLimit = 0,
		Wide,
		Tall,

		Res16by9,
		Res4by3,
	};

	// アンチエイリアスクオリティ
	public enum ConfigAntiAliasQuality
	{
		Off = 0,                // アンチエイリアスの出力結果はMultiSampleに影響を与えない
		x2,                     // アンチエイリアス2x
		x4,                     // アンチエイリアス4x
		x8,                     // アンチエイリアス8x
	};

	// シャドウの描画
	public enum ConfigShadowQuality
	{
		Disable = 0,            // シャドウを描画しない
		HardOnly,               // ハードシャドウのみ描画する
		All,                    // ハードとソフトを描画する
	};

	// テクスチャクオリティ
	public enum ConfigTextureQuality
	{
		/// <summary>
		/// The value is used directly as QualitySettings.masterTextureLimit, so Full, Half and
		/// Quarter must stay 0, 1 and 2.
		/// </summary>
		Full = 0,               // テクスチャ、法線、特徴といったすべてのマップを全解像度で読み込む
		Half,                   // マップの解像度を1/2に落として読み込む
		Quarter,                // マップの解像度を1/4に落として読み込む
	};

	/// <summary>
	/// When false, Awake loads the stored values without applying them; they take effect on the
	/// next ApplySettings call.
	/// </summary>
	[SerializeField]
	[Tooltip("読み込み時に設定値を適用する")]
	public bool applySettings = true;
	[SerializeField]
	[Tooltip("デフォルトの表示モード")]
	public ConfigrationManager.ScreenMode screenMode = ConfigrationManager.ScreenMode.Windowed;
	[SerializeField]
	[Tooltip("初期解像度")]
	public int defaultWidth = 1280;
	[SerializeField]
	[Tooltip("初期解像度")]
	public int defaultHeight = 720;
	[SerializeField]
	[Tooltip("解像度制限")]
	public ConfigrationManager.RESOLUTIONLIMIT resolutionLimit = ConfigrationManager.RESOLUTIONLIMIT.Res16by9;
	[SerializeField]
	[Tooltip("異方性フィルタのON/OFF")]
	public bool defaultAnisoFilter = false;
	[SerializeField]
	[Tooltip("VSync待ちON/OFF")]
	public bool defaultWaitVsync = true;
	
	[SerializeField]
	[Tooltip("影の品質")]
	public ConfigrationManager.ConfigShadowQuality shadowQuality = ConfigrationManager.ConfigShadowQuality.All;
	[SerializeField]
	[Tooltip("アンチエイリアスの品質")]
	public ConfigrationManager.ConfigAntiAliasQuality antiAliasQuality = ConfigrationManager.ConfigAntiAliasQuality.Off;
	[SerializeField]
	[Tooltip("テクスチャの品質")]
	public ConfigrationManager.ConfigTextureQuality textureQuality = ConfigrationManager.ConfigTextureQuality.Full;

	/// <summary>
	/// Only affects an orthographic main camera; ApplySettings derives its orthographic size from
	/// the current height.
	/// </summary>
	[SerializeField]
	[Tooltip("Main Cameraをdot by dotにする")]
	public bool dotByDot = false;
	/// <summary>
	/// ApplySettings replaces zero or negative values with 100 before using this.
	/// </summary>
	[SerializeField]
	[Tooltip("1unitあたりのピクセル数(Dot by dotのとき)")]
	public float pixelsPerUnit = 128.0f;

	[SerializeField]
	[Tooltip("可変Windowのとき、ワークエリアに収まるように表示サイズを調整する")]
	public bool autoAdjustWindowWorkArea = false;

	// 現在の表示モード
	private ConfigrationManager.ScreenMode _currentScreenMode;
	// BGMもろもろ
	private float[] _soundVolumes = new float[(int)ConfigrationManager.VolumeType.Default];

	// 現在の解像度
	private int _currentWidth;
	private int _currentHeight;

	// 解像度制限
	private ConfigrationManager.RESOLUTIONLIMIT _resolutionLimit;
	// 異方性フィルタのON/OFF
	private bool _enableAnisoFilter;
	// VSync待ちON/OFF
	private bool _waitVsync;
	// アンチエイリアスの品質
	private ConfigrationManager.ConfigAntiAliasQuality _antiAliasQuality;
	// 影の品質
	private ConfigrationManager.ConfigShadowQuality _shadowQuality;
	// テクスチャの品質
	private ConfigrationManager.ConfigTextureQuality _textureQuality;

	// Muteしている
	private bool _muteSound = false;

	// 取得した解像度のリスト
	private List<Resolution> _screenResolutions = new List<Resolution>();

	#region 可変Window向け処理
	/// <summary>
	/// Field order matches the Win32 RECT that the user32 calls fill: four ints, left, top, right,
	/// bottom.
	/// </summary>
	struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}
	enum Const : int
	{
		/// <summary>
		/// SystemParametersInfo action that returns the primary monitor's work area, which is the
		/// desktop without the taskbar.
		/// </summary>
		SPI_GETWORKAREA = 0x0030
	}
	[DllImport("user32.dll", EntryPoint = "GetWindowRect")]
	static extern bool GetWindowRect(System.IntPtr hWnd, out RECT rect);
	[DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
	static extern System.IntPtr GetActiveWindow();
	[DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
	static extern bool SystemParametersInfo(uint uiAction, uint uiParam, out RECT rect, uint fWinIni);
	[DllImport("user32.dll", EntryPoint = "MoveWindow")]
	static extern bool MoveWindow(System.IntPtr hWnd, int X, int Y, int nWidth, int nHeight, int bRepaint);
	[DllImport("user32.dll", EntryPoint = "IsZoomed")]
	static extern bool IsZoomed(System.IntPtr hWnd);
	[DllImport("user32.dll", EntryPoint = "IsIconic")]
	static extern bool IsIconic(System.IntPtr hWnd);

	/// <summary>
	/// Captured in LoadSettings and reused by DelayResize to query and move the window.
	/// </summary>
	private System.IntPtr _hWnd;
	#endregion

	void Awake()
	{
		// When Instance already refers to another object, that object reapplies its settings and
		// this duplicate GameObject is destroyed.
		if ( SingletonMonoBehaviour<ConfigrationManager>.Instance != this ) {

			// 既に存在するときは設定値の適用だけ行っておく
			SingletonMonoBehaviour<ConfigrationManager>.Instance.ApplySettings();

			Destroy(this.gameObject);
			return;
		} else {

			DontDestroyOnLoad(this.gameObject);

			// Settings must be loaded before InitResolutions, which filters by the loaded
			// _resolutionLimit.
			LoadSettings(applySettings);

			InitResolutions();
		}
	}

	// Use this for initialization
	void LoadSettings(bool apply)
	{
		_hWnd = GetActiveWindow();

		// ウィンドウサイズ
		RECT rct = new RECT();
		GetWindowRect(_hWnd, out rct);
		// ディスクトップサイズ
		RECT wkrct = new RECT();
		SystemParametersInfo((uint)Const.SPI_GETWORKAREA, 0, out wkrct, 0);

		// 表示モード
		_currentScreenMode = (ConfigrationManager.ScreenMode)System.Enum.ToObject(typeof(ConfigrationManager.ScreenMode), PlayerPrefs.GetInt("FullScreenMode", ( int )this.screenMode));
		// 現在の解像度
		_currentWidth = PlayerPrefs.GetInt("ScreenWidth", this.defaultWidth);
		_currentHeight = PlayerPrefs.GetInt("ScreenHeight", this.defaultHeight);
		// 解像度制限
		_resolutionLimit = (ConfigrationManager.RESOLUTIONLIMIT)System.Enum.ToObject(typeof(ConfigrationManager.RESOLUTIONLIMIT), PlayerPrefs.GetInt("ResolutionLimit", (int)this.resolutionLimit));
		// 異方性フィルタのON/OFF
		_enableAnisoFilter = PlayerPrefs.GetInt("EnableAnisoFilter", this.defaultAnisoFilter ? 1 : 0) != 0 ? true : false;
		// VSync待ちON/OFF
		_waitVsync = PlayerPrefs.GetInt("WaitVsync", this.defaultWaitVsync ? 1 : 0) != 0 ? true : false;
		// アンチエイリアスの品質
		_antiAliasQuality = (ConfigrationManager.ConfigAntiAliasQuality)System.Enum.ToObject(typeof(ConfigrationManager.ConfigAntiAliasQuality), PlayerPrefs.GetInt("AntiAliasQuality", (int)this.antiAliasQuality));
		// 影の品質
		_shadowQuality = (ConfigrationManager.ConfigShadowQuality)System.Enum.ToObject(typeof(ConfigrationManager.ConfigShadowQuality), PlayerPrefs.GetInt("ShadowQuality", (int)this.shadowQuality));
		// テクスチャの品質
		_textureQuality = (ConfigrationManager.ConfigTextureQuality)System.Enum.ToObject(typeof(ConfigrationManager.ConfigTextureQuality), PlayerPrefs.GetInt("TextureQuality", (int)this.textureQuality));



		// デフォルト音量
		float[] defaultVolumes = {
			// 効果音
			1.0f,
			// BGM
			0.9f,
			// 音声
			1.0f,
			// システム音
			0.75f,
			// 最終マスター
			1.0f
		};

		// 音量
		for ( int i = 0; i < (int)VolumeType.Default; i++ ) {
			// The defaults come from defaultVolumes in VolumeType order, so that array needs at
			// least five entries.
			_soundVolumes[i] = PlayerPrefs.GetFloat("SoundVolume" + i, defaultVolumes[i]);
		}

		// Mute
		_muteSound = PlayerPrefs.GetInt("MuteSound", 0) != 0 ? true : false;

		// 設定を適用
		if ( apply ) {

			ApplySettings();
		}
	}

	void SaveSettings()
	{
		// 表示モード
		PlayerPrefs.SetInt("FullScreenMode", (int)_currentScreenMode);

		// 現在の解像度
		PlayerPrefs.SetInt("ScreenWidth", _currentWidth);
		PlayerPrefs.SetInt("ScreenHeight", _currentHeight);

		// 解像度制限
		PlayerPrefs.SetInt("ResolutionLimit", (int)_resolutionLimit);

		// 異方性フィルタのON/OFF
		PlayerPrefs.SetInt("EnableAnisoFilter", _enableAnisoFilter ? 1 : 0);

		// VSync待ちON/OFF
		PlayerPrefs.SetInt("WaitVsync", _waitVsync ? 1 : 0);

		// アンチエイリアスの品質
		PlayerPrefs.SetInt("AntiAliasQuality", (int)_antiAliasQuality);

		// 影の品質
		PlayerPrefs.SetInt("ShadowQuality", (int)_shadowQuality);

		// テクスチャの品質
		PlayerPrefs.SetInt("TextureQuality", (int)_textureQuality);

		// 音量
		SaveVolumes();
	}

	/// <summary>
	/// SetVolume and MuteSound call this on its own, so sound changes do not rewrite the display
	/// keys.
	/// </summary>
	void SaveVolumes()
	{
		// 音量
		for ( int i = 0; i < (int)VolumeType.Default; i++ ) {
			PlayerPrefs.SetFloat("SoundVolume" + i, _soundVolumes[i]);
		}

		// Mute
		PlayerPrefs.SetInt("MuteSound", _muteSound ? 1 : 0);
	}

	/// <summary>
	/// Copies the inspector defaults into the live fields, leaving volumes, mute and PlayerPrefs
	/// untouched; nothing is stored until SaveSettings runs.
	/// </summary>
	void ResetDefaultSettings(bool apply)
	{
		this._currentScreenMode = this.screenMode;

		this._currentWidth = this.defaultWidth;
		this._currentHeight = this.defaultHeight;

		this._resolutionLimit = this.resolutionLimit;

		this._enableAnisoFilter = this.defaultAnisoFilter;

		this._waitVsync = this.defaultWaitVsync;

		this._antiAliasQuality = this.antiAliasQuality;
		this._shadowQuality = this.shadowQuality;
		this._textureQuality = this.textureQuality;

		// 設定を適用
		if ( apply ) {

			ApplySettings();
		}
	}

	UnityEngine.ShadowQuality GetShadowQuality()
	{
		switch ( _shadowQuality )
		{
			case ConfigShadowQuality.Disable:
				return ShadowQuality.Disable;
			case ConfigShadowQuality.HardOnly:
				return ShadowQuality.HardOnly;
			case ConfigShadowQuality.All:
				return ShadowQuality.All;
		}

		// Fallback for an int outside the enum, which Enum.ToObject in LoadSettings accepts from a
		// stored pref.
		return ShadowQuality.Disable;
	}

	// 各値を適用する
	void ApplySettings()
	{
		Screen.SetResolution(_currentWidth, _currentHeight, _currentScreenMode == ScreenMode.FullScreen ? true : false);

		QualitySettings.anisotropicFiltering = _enableAnisoFilter ? AnisotropicFiltering.Enable : AnisotropicFiltering.Disable;
		// Value n becomes 1 << n samples, so x2 (1) gives 2, x4 (2) gives 4 and x8 (3) gives 8,
		// while Off gives 0.
		QualitySettings.antiAliasing = _antiAliasQuality == ConfigAntiAliasQuality.Off ? 0 : 1 << (int)_antiAliasQuality;
		QualitySettings.vSyncCount = _waitVsync ? 1 : 0;
		QualitySettings.shadows = GetShadowQuality();
		// Full, Half and Quarter become a texture limit of 0, 1 or 2, that is full, half or
		// quarter resolution.
		QualitySettings.masterTextureLimit = (int)_textureQuality;

		// NOTE : Screen.SetResolutionでは、利用中のモニターだけ更新されるので、プライマリ以外は設定されない

		// 現在のCameraに対して設定を適用
		Camera camera = Camera.main;
		if ( dotByDot && camera.orthographic ) {

			if(pixelsPerUnit <= 0)  {
				pixelsPerUnit = 100;
			}

			// The orthographic size is half the view height in world units: 720 px at 128 px per
			// unit gives 720 / 256 = 2.8125, so one unit spans 128 screen pixels.
			float orthographicSize = _currentHeight / (pixelsPerUnit * 2.0f);
			camera.orthographicSize = orthographicSize;
		}

		// 可変Windowで、ワークエリアサイズ自動補正
		if( this.autoAdjustWindowWorkArea && _currentScreenMode == ScreenMode.Windowed ) {

			// 0.1秒にしないと正しい結果を返さないかも・・・
			Invoke("DelayResize", 0.1f);
		}
	}

	// 可変Windowで、ワークエリアサイズ自動補正
	void DelayResize()
	{
		// Minimized or maximized windows are left as they are.
		bool iconic = IsIconic(_hWnd);
		bool zoomed = IsZoomed(_hWnd);

		if ( ! iconic && ! zoomed && _currentScreenMode == ScreenMode.Windowed ) {

			// ウィンドウサイズ
			RECT wndrct = new RECT();
			GetWindowRect(_hWnd, out wndrct);
			int width = wndrct.right - wndrct.left;
			int height = wndrct.bottom - wndrct.top;

			// プライマリモニタのワークエリアを使う
			RECT wkrct = new RECT();
			SystemParametersInfo((uint)Const.SPI_GETWORKAREA, 0, out wkrct, 0);
			int wkwidth = wkrct.right - wkrct.left;
			int wkheight = wkrct.bottom - wkrct.top;

			bool moveWindow = false;
			// Each axis larger than the work area is clamped to it and pinned to coordinate 0; for
			// example, a 1300-high window on a 1040-high work area becomes 1040 high at top 0.
			if ( height > wkheight ) {
				moveWindow = true;

				height = wkheight;
				wndrct.top = 0;
			}
			if ( width > wkwidth ) {
				moveWindow = true;

				width = wkwidth;
				wndrct.left = 0;
			}
			// One MoveWindow call covers both axes; the final 1 requests a repaint.
			if ( moveWindow ) {

				MoveWindow(_hWnd, wndrct.left, wndrct.top, width, height, 1);
			}
		}
	}

	// 解像度が制限に達しているか調べる
	public bool CheckResolution(int width, int height, ConfigrationManager.RESOLUTIONLIMIT limit = ConfigrationManager.RESOLUTIONLIMIT.NoLimit)
	{
		// The aspect is width over height, so 1920x1080 gives about 1.78.
		float aspect = ( float )width / height;

		return CheckResolution(aspect, limit);
	}

	public bool CheckResolution(float aspect, ConfigrationManager.RESOLUTIONLIMIT limit = ConfigrationManager.RESOLUTIONLIMIT.NoLimit)
	{
		// NoLimit accepts every aspect, Wide square and wider, and Tall square and narrower.
		// Res16by9 takes 1.58 to 1.8, which includes 16:10 (1.6). Res4by3 takes 1.24 to 1.4, so
		// 5:4 (1.25) and 4:3 (1.33) both pass.
		switch ( limit )
		{
			case ConfigrationManager.RESOLUTIONLIMIT.NoLimit:
				return true;
			case ConfigrationManager.RESOLUTIONLIMIT.Wide:
				if ( aspect >= 1.0f )
					return true;
				break;
			case ConfigrationManager.RESOLUTIONLIMIT.Tall:
				if ( aspect <= 1.0f )
					return true;
				break;
			case ConfigrationManager.RESOLUTIONLIMIT.Res16by9:
				if ( aspect >= 1.58f && aspect <= 1.8f )
					return true;
				break;
			case ConfigrationManager.RESOLUTIONLIMIT.Res4by3:
				if ( aspect >= 1.24f && aspect <= 1.4f )
					return true;
				break;
		}
		return false;
	}

	// 解像度のリスト初期化
	private void InitResolutions()
	{
		// The list is rebuilt from scratch on each call.
		_screenResolutions.Clear();

		// 解像度はMainモニタのものを使う
		Resolution[] resolutions = Screen.resolutions;

		foreach(Resolution res in resolutions) {

			// Drops sizes that fail the aspect limit, and drops repeats that differ only in
			// refresh rate, keeping the first of each size in Screen.resolutions order.
			if ( CheckResolution(res.width, res.height, _resolutionLimit) && ! CompairResolution(res.width, res.height) ) {

				_screenResolutions.Add(res);
			}
		}

		// If nothing passes the filter, the current desktop resolution is used, so after this runs
		// the list holds at least one entry.
		if(_screenResolutions.Count == 0) {

			Resolution currentResolution = Screen.currentResolution;

			_screenResolutions.Add(currentResolution);
		}
	}

	// 取得した解像度のリストを返す
	public List<Resolution> GetResolutions()
	{
		// Returns the manager's own list, so a caller that modifies it changes what
		// GetNextResolution and GetStringIDList see.
		return _screenResolutions;
	}

	// getResolution()で取得したエントリに含まれているか調べる
	public bool CompairResolution(int width, int height)
	{
		// Checks only width and height against the entries accepted so far.
		foreach(Resolution res in _screenResolutions) {

			// refreshRateは考慮しない
			if ( res.width == width && res.height == height ) {

				return true;
			}
		}
		return false;
	}

	// 現在を基点に、取得した解像度のリストから次の物を返す
	public Resolution GetNextResolution(int width, int height)
	{
		// With an empty list, the requested size is echoed back unchanged.
		if( _screenResolutions.Count == 0 )
		{
			// エラー対策として指定された解像度をそのまま返す
			Resolution res = new Resolution();
			res.width = width;
			res.height = height;
			return res;
		}

		int count = _screenResolutions.Count;
		for(int i=0; i<count; ++i) {

			if ( _screenResolutions[i].width == width ) {

				// refreshRateは考慮しないため、width & heightのみに絞る
				if ( _screenResolutions[i].height == height ) {

					// A matching size advances to the next entry and wraps: with three entries, a
					// match at index 2 returns index 0. A size not in the list also returns index
					// 0.
					if ( i + 1 < count ) {

						return _screenResolutions[i + 1];
					} else {

						return _screenResolutions[0];
					}
				}
			}
		}

		return _screenResolutions[0];
	}

	// 音量取得
	public float GetVolume(ConfigrationManager.VolumeType type)
	{
		int index = (int)type;
		// Default and other out-of-range casts fall outside 0 to 4 and read as 0.
		if ( index >= 0 && index < (int)ConfigrationManager.VolumeType.Default )
			return _soundVolumes[index];

		// エラー
		return 0.0f;
	}

	// 音量設定
	public void SetVolume(ConfigrationManager.VolumeType type, float volume, bool save = true)
	{
		int index = (int)type;
		if ( index >= 0 && index < (int)ConfigrationManager.VolumeType.Default ) {
			// The volume is stored unclamped; save defaults to true, so each change writes every
			// volume and the mute flag.
			_soundVolumes[index] = volume;

			if ( save ) {
				SaveVolumes();
			}
		}
	}
	
	// mute?
	public bool isMuteSound()
	{
		return _muteSound;
	}
	
	// mute
	public void MuteSound(bool mute, bool save = true)
	{
		// This only stores the flag; nothing here silences audio.
		_muteSound = mute;

		if ( save ) {
			SaveVolumes();
		}
	}

	// 
	// コールバック
	// 
	// Get
	public bool GetBoolData(int index)
	{
		// The index is cast to ConfigUIBoolPortID, and unhandled ids read as false.
		switch ( (ConfigUIBoolPortID)index )
		{
		case ConfigUIBoolPortID.VSync:
			return _waitVsync;
		case ConfigUIBoolPortID.FullScreen:
			return _currentScreenMode == ScreenMode.FullScreen ? true : false;
		}
		return false;
	}

	// Set
	public void UpdateBoolData(int index, bool data)
	{
		bool updated = true;

		switch ( (ConfigUIBoolPortID)index )
		{
			case ConfigUIBoolPortID.VSync:
				_waitVsync = data;
				break;
			case ConfigUIBoolPortID.FullScreen:
				_currentScreenMode = data ? ScreenMode.FullScreen : ScreenMode.Windowed;
				break;
			default:
				updated = false;
				break;
		}

		// Only VSync and FullScreen get here, and ApplySettings also reissues Screen.SetResolution
		// with the current size.
		if ( updated ) {

			SaveSettings();

			// 設定を適用
			ApplySettings();
		}
	}

	//
	// 音量 UI向けのIF（indexはVolumeType）
	//
	// Get
	public float GetFloatData(int index)
	{
		// The index is taken as a VolumeType, so UI slot n maps to volume channel n.
		return GetVolume((ConfigrationManager.VolumeType)index);
	}

	// Set
	public void UpdateFloatData(int index, float data)
	{
		SetVolume((ConfigrationManager.VolumeType)index, data);
	}

	//
	// 文字列ID UI向けのIF
	//   解像度の選択にも使っている
	// 
	// Get
	public ELUISTRINGID[] GetStringIDList(int index)
	{
		// Only the Resolution port has a list; every other port gets null.
		if ( ( ConfigUIStringIDPortID )index == ConfigUIStringIDPortID.Resolution ) {

			List<Resolution> resolutions = GetResolutions();

			List<ELUISTRINGID> ids = new List<ELUISTRINGID>();
			foreach ( Resolution res in resolutions) {

				ELUISTRINGID id = new ELUISTRINGID();
				// Packs the width above the height: 1920x1080 becomes 1920 * 65536 + 1080 =
				// 125830200, which UpdateStringIDCurrent unpacks.
				id.id = ( uint )( res.width * 65536 + res.height );
				id.text = res.width + " x " + res.height;

				ids.Add(id);
			}

			return ids.ToArray();
		}

		return null;
	}

	// Set
	public void UpdateStringIDList(int index, ELUISTRINGID[] data)
	{
		// 未対応
	}

	// Get
	public uint GetStringIDCurrent(int index)
	{
		if ( ( ConfigUIStringIDPortID )index == ConfigUIStringIDPortID.Resolution ) {

			// Uses the same packing as GetStringIDList, so the UI can find the current entry in
			// that list.
			return (uint)( _currentWidth * 65536 + _currentHeight );
		}

		return 0;
	}

	// Set
	public void UpdateStringIDCurrent(int index, uint id)
	{
		bool updated = true;
		switch ( (ConfigUIStringIDPortID )index )
		{
		case ConfigUIStringIDPortID.Resolution:
				// Zero is rejected as no selection; otherwise the id is unpacked, so 125830200 /
				// 65536 = 1920 with remainder 1080.
				if ( id != 0) {

					_currentWidth = (int)(id / 65536);
					_currentHeight = (int)(id % 65536);
				} else {

					updated = false;
				}
				break;
			default:
				updated = false;
				break;
		}

		if ( updated ) {

			// Saves before applying, so the stored size matches what was requested.
			SaveSettings();

			// 設定を適用
			ApplySettings();
		}
	}
}
