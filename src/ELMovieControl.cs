/*
 * Plays a VideoClip loaded from Resources onto a SpriteRenderer or RawImage through one or two
 * VideoPlayers, each drawing into its own RenderTexture. Init chooses single or double buffering
 * (children "Image1" and "Image2") and adjusts conflicting mode flags. PlayMovieClip loads the
 * clip and builds the textures, and PrepareMovie registers prepareCompleted handlers that reveal
 * the output and, in AutoPlay, start playback. In StepByStep mode Update advances frames itself
 * from elapsed time; at each wrap it rewinds, or swaps players so one shows its start while the
 * other is rewound. The label properties hook player events that call
 * GameScriptManager.GotoAndPlay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using DG.Tweening;

public class ELMovieControl : MonoBehaviour
{
    // プレイモード
    public enum PlayMode
    {
        /// <summary>
        /// The VideoPlayer plays by itself; Update does nothing in this mode.
        /// </summary>
        AutoPlay,
        /// <summary>
        /// Update drives the current player one StepForward at a time, based on elapsed time.
        /// </summary>
        StepByStep,
        /// <summary>
        /// Init clears every buffering flag for this mode and fetches no VideoPlayer.
        /// </summary>
        SerialImages,
    }
    [SerializeField]
    PlayMode _playMode = PlayMode.StepByStep;

    /// <summary>
    /// When true, Init takes the players from the children "Image1" and "Image2" and forces
    /// StepByStep.
    /// </summary>
    [SerializeField]
    bool _doubleBuffer = false;
    /// <summary>
    /// Implies double buffering; at each loop Update hides Image1 while its player rewinds, so
    /// Image2 stays visible, held at its first frame.
    /// </summary>
    [SerializeField]
    bool _firstFrameDouble = false;

    // 表示先
    // Sprite: スプライトを使用して再生
    // RawImage : RawImageを使用して再生
    enum VideoTarget
    {
        Unknown,
        Sprite,
        RawImage,
        Image,
    }

    /// <summary>
    /// Slot 0 is the front player (Image1 when double buffered) and slot 1 the back one; single
    /// buffering uses slot 0 only.
    /// </summary>
    VideoPlayer[] _videoPlayer = new VideoPlayer[2];
    SpriteRenderer _sprite;
    RawImage[] _rawImage = new RawImage[2];

    bool _autoResize = true;
    VideoClip[] _videoClip = new VideoClip[2];
    RenderTexture[] _renderTexture = new RenderTexture[2];
    bool _isPause = false;
    /// <summary>
    /// When true, each player is given its own loaded clip reference; otherwise both players share
    /// _videoClip[0].
    /// </summary>
    bool _doubleClip = false;
    string _loopLabel = null;
    string _frameLabel = null;

    bool _addFrameLabel = false;
    bool _addLoopLabel = false;
    GameScriptManager _manager = null;
    bool _initialized = false;

    Transform _parent = null;

    /// <summary>
    /// _readyToPlay[i] is true from PrepareMovie until that player's completion handler runs;
    /// _isPlay[i] becomes true once it has been prepared and stays so until StopMovieClip.
    /// </summary>
    bool[] _readyToPlay = new bool[2];
    bool[] _isPlay = new bool[2];

    /// <summary>
    /// Seconds accumulated by Update while playing; multiplied by frameRate it gives the frame the
    /// player should show.
    /// </summary>
    float _durationTime = 0.0f;
    /// <summary>
    /// Player that Update steps and that videoPlayer returns; toggles between 0 and 1 at each loop
    /// when double buffered.
    /// </summary>
    int _currentIndex = 0;
    /// <summary>
    /// Player that has just finished a cycle and waits for its rewind.
    /// </summary>
    int _readyToResetIndex = 1;
    /// <summary>
    /// Number of lagging Updates left before the waiting player is rewound, or Image1 is shown
    /// again.
    /// </summary>
    int _resetCount = 0;
	/// <summary>
	/// StepForward calls issued in the current cycle; keeps stepping at or below the target frame
	/// and shows that a cycle is under way.
	/// </summary>
	ulong _currentWorkFrame = 0;
    VideoTarget _targetType;

    /// <summary>
    /// Awake and Start both call Init, and the _initialized flag makes every call after the first
    /// return at once.
    /// </summary>
    void Awake()
    {
        Init();
    }
    void Start()
    {
        Init();
    }
    void Init()
    {
        if (_initialized)
        {
            return;
        }
        // SerialImagesのときには、数パターン制限ある
        if (_playMode == PlayMode.SerialImages)
        {
            _doubleBuffer = false;
            _firstFrameDouble = false;
            _doubleClip = false;
        }

        // The first-frame trick needs the second player, so it switches double buffering on.
        if (firstFrameDouble)
        {
            _doubleBuffer = true;
        }

        if (doubleBuffer)
        {
            // ダブルバッファのときは、ステップバイステップのみ
            // AutoPlayMoveはRawImageは対応外
            _playMode = PlayMode.StepByStep;
            // ダブルバッファの場合のコンポーネント設定
            // Image1とImage2が存在すること
            GameObject image1 = transform.Find("Image1").gameObject;
            _videoPlayer[0] = image1.GetComponent<VideoPlayer>();
            _rawImage[0] = image1.GetComponent<RawImage>();

            GameObject image2 = transform.Find("Image2").gameObject;
            _videoPlayer[1] = image2.GetComponent<VideoPlayer>();
            _rawImage[1] = image2.GetComponent<RawImage>();
            _targetType = VideoTarget.RawImage;

            // Image1のイメージは一番手前に表示される
            image1.transform.SetAsLastSibling();

            // 再生クリップが登録されていない場合には、一旦非表示にする。
            if (_videoPlayer[0].clip == null)
            {
                _videoPlayer[0].playOnAwake = false;
                _videoPlayer[1].playOnAwake = false;
                Show(false, 0);
                Show(false, 1);
            }
        }
        else
        {
            // シングルバッファの場合のコンポーネント設定
            _sprite = GetComponent<SpriteRenderer>();
            _rawImage[0] = GetComponent<RawImage>();
            // A SpriteRenderer wins when both are present; with neither, _targetType stays Unknown
            // and SetColor and Show do nothing.
            if (_sprite)
            {
                _targetType = VideoTarget.Sprite;
            }
            else if (_rawImage[0])
            {
                _targetType = VideoTarget.RawImage;
            }

            if (_playMode != PlayMode.SerialImages)
            {
				// Only the VideoPlayer modes need a player on this object.
				_videoPlayer[0] = GetComponent<VideoPlayer>();

                // 再生クリップが登録されていない場合には、一旦非表示にする。
                if (_videoPlayer[0].clip == null)
                {
                    _videoPlayer[0].playOnAwake = false;
                    Show(false, 0);
                }
            }
            else
            {
                Show(false, 0);
            }
        }

        // Resets the playback state, so IsPlay, IsReady and IsPause report false until a clip has
        // been prepared.
        _currentIndex = 0;
        _currentWorkFrame = 0;
        _readyToResetIndex = 1;
        _resetCount = 0;
        _readyToPlay[0] = false;
        _readyToPlay[1] = false;
        _isPlay[0] = false;
        _isPlay[1] = false;
        _isPause = false;
        _initialized = true;
	}

    /// 動画再生を開始
    /// movieName : 再生開始する動画名
    /// repeat : 繰り返し再生させる場合には、trueを設定する。
    /// 動画は、Resouces以下に配置しておくこと（以下のフォルダからも読み込む +"movie/"）
    public bool PlayMovieClip(string movieName, bool loop = true)
    {
        // すでに再生中の場合は、一旦止める
        if (IsPlay())
        {
            StopMovieClip();
        }


        // Both routes return whether a clip was set up; a clip already playing was stopped just
        // above.
        if (_playMode == PlayMode.SerialImages)
        {
            return PlayMovieClipWithContinuousImages(movieName, loop);
        }
        else
        {
            return PlayMovieClipWithVideoPlayer(movieName, loop);
        }
    }

    bool PlayMovieClipWithContinuousImages(string movieName, bool loop)
    {
        TextAsset textAsset = Resources.Load(movieName) as TextAsset;
        
        return false;
    }

    /// <summary>
    /// Tries movieName at the Resources root, then under "movie/"; for "intro" that is
    /// Resources/intro, then Resources/movie/intro. Returns false when neither path loads as a
    /// VideoClip.
    /// </summary>
    bool PlayMovieClipWithVideoPlayer(string movieName, bool loop)
    {
        // 再生するムービークリップを取得
        _videoClip[0] = Resources.Load(movieName) as VideoClip;
        if (_videoClip[0] != null)
        {
            if (doubleClip)
            {
                _videoClip[1] = Resources.Load(movieName) as VideoClip;
            }
        }
        else
        {
            // 見つからない場合には、movieフォルダを探す
            _videoClip[0] = Resources.Load("movie/" + movieName) as VideoClip;
            if (_videoClip[0] != null && doubleClip)
            {
                _videoClip[1] = Resources.Load("movie/" + movieName) as VideoClip;
            }
        }
        if (_videoClip[0] != null)
        {
            // 動画再生用RenderTextureを指定された動画の解像度で作成する。
            int bufferCount = doubleBuffer ? 2 : 1;
            for (int i = 0; i < bufferCount; i++)
            {
                _renderTexture[i] = new RenderTexture((int)_videoClip[0].width, (int)_videoClip[0].height, 0);
                if (_targetType == VideoTarget.RawImage)
                {
                    _rawImage[i].texture = _renderTexture[i];

                    // アニメーションが親に付いているので親を変更
                    if (i == 0)
                    {
                        // Only once per call; worldPositionStays false keeps the local transform
                        // values under the new parent, which falls back to the manager's canvas.
                        gameObject.transform.SetParent(parentTransform, false);
                    }
                }

                // 動画再生
                _videoPlayer[i].clip = doubleClip ? _videoClip[i] : _videoClip[0];
                _videoPlayer[i].renderMode = UnityEngine.Video.VideoRenderMode.RenderTexture;
                _videoPlayer[i].targetTexture = _renderTexture[i];
                _videoPlayer[i].frame = 0;
                _videoPlayer[i].isLooping = loop;

                // 再生準備可能になるまでは表示しない
                // DoubleBuffferの場合には、_videoPlayer[0]を表示する。
                SetColor(Color.clear, i);

                // bufferCountの数、再生するがRenderTextureが異なる
                Show(true, i);
            }
            if (_autoResize)
            {
                SetClipSize(_videoClip[0].width, _videoClip[0].height);
            }

            // Image1のイメージは一番手前に表示される
            _videoPlayer[0].transform.SetAsLastSibling();

            // Display happens later, when each player's preparation completes; the call itself
            // returns at once.
            PrepareMovie();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Restarts the timing counters and begins preparation of each active player. _readyToPlay is
    /// set before Prepare because the completion handler ignores players whose flag is false.
    /// </summary>
    void PrepareMovie()
    {
        _isPause = false;
        _durationTime = 0.0f;
        _currentIndex = 0;
        _resetCount = 0;
        _currentWorkFrame = 0;
        int bufferCount = doubleBuffer ? 2 : 1;
        // シングル、ダブルクリップの場合には、クリップ毎に動画準備を実施する
        for (int i = 0; i < bufferCount; i++)
        {
            _isPlay[i] = false;
            _readyToPlay[i] = true;
            if (i == 0)
            {
                _videoPlayer[i].prepareCompleted += MovieClipPrepareCompleted1;
            }
            else
            {
                _videoPlayer[i].prepareCompleted += MovieClipPrepareCompleted2;
            }
            _videoPlayer[i].Prepare();

            // 準備完了なら、即時動画を始める
            if (_videoPlayer[i].isPrepared)
            {
                MovieClipPrepareCompleted(_videoPlayer[i], i);
            }
        }
    }

    /// <summary>
    /// Separate handlers per slot, so each player's subscription can be removed on its own.
    /// </summary>
    void MovieClipPrepareCompleted1(VideoPlayer vp)
    {
        MovieClipPrepareCompleted(vp, 0);
    }

    void MovieClipPrepareCompleted2(VideoPlayer vp)
    {
        MovieClipPrepareCompleted(vp, 1);
    }

    /// <summary>
    /// Unsubscribes itself first, so every PrepareMovie call adds exactly one live subscription per
    /// player.
    /// </summary>
    void MovieClipPrepareCompleted(VideoPlayer vp, int index)
    {
        if (index == 0)
        {
            vp.prepareCompleted -= MovieClipPrepareCompleted1;
        }
        else
        {
            vp.prepareCompleted -= MovieClipPrepareCompleted2;
        }

        if (_readyToPlay[index])
        {
            _readyToPlay[index] = false;
            // 準備が完了した
            SetColor(Color.white, index);
            Show(true, index);
            // In every other mode the player is held at frame 0 and Update steps it.
            if (playMode == PlayMode.AutoPlay)
            {
                vp.Play();
            }
            else
            {
                if (vp.frame != 0)
                {
                    vp.frame = 0;
                }
            }
            _isPlay[index] = true;
            // Preparing the back player does not restart the clock of the player on screen.
            if (_currentIndex == index)
            {
                _durationTime = 0.0f;
                _currentWorkFrame = 0;
            }
        }
    }

    /// 動画を停止する
    /// show : trueの場合、動画を停止したときに止めた場面を画面に残す。falseの場合、動画を非表示にする。
    public void StopMovieClip(bool show = false)
    {
        // With show true the clip is only paused and its last frame stays visible; otherwise each
        // buffer is stopped, detached from its texture, hidden, and its RenderTexture destroyed.
        if (show)
        {
            Pause(true);
        }
        else
        {
            int bufferCount = doubleBuffer ? 2 : 1;
            for (int i = 0; i < bufferCount; i++)
            {
                _videoPlayer[i].Stop();
                _videoPlayer[i].clip = null;
                _videoPlayer[i].targetTexture = null;
                if (_rawImage[i])
                {
                    _rawImage[i].texture = null;
                }
                Destroy(_renderTexture[i]);
                _renderTexture[i] = null;
                _videoClip[i] = null;
                _isPlay[i] = false;
                _readyToPlay[i] = false;
                Show(false, i);
            }
            _isPause = false;
        }
    }


    /// ポーズ
    /// p == trueで一時停止中にする
    public bool Pause(bool p)
    {
        if (!IsPlay())
        {
            return false;
        }

        if (p)
        {
            if (!IsPause())
            {
                _isPause = true;
                if (playMode == PlayMode.AutoPlay)
                {
                    // ポーズ
                    _videoPlayer[0].Pause();
                }
                return true;
            }
            // すでにポーズ中
        }
        else
        {
            if (IsPause())
            {
                _isPause = false;
                if (playMode == PlayMode.AutoPlay)
                {
                    // 再開
                    _videoPlayer[0].Play();
                }
                return true;
            }
            // ポーズ中ではない
        }
        return false;
    }

    public bool IsPlay()
    {
        // True once either player has finished preparing and until StopMovieClip.
        return _isPlay[0] || _isPlay[1];
    }

    public bool IsReady()
    {
        // True while a preparation is still pending.
        return _readyToPlay[0] || _readyToPlay[1];
    }

    public bool IsPause()
    {
        return _isPause;
    }

    public void SetClipSize(float width, float height) {  
    }

    // ラベルに飛ぶときのマネージャーへのアクセス
    public GameScriptManager manager {
        get
        {
            if (_manager == null)
            {
                GameObject go = GameObject.Find("MainLoop");
                if (go == null)
                {
                    go = GameObject.Find("Main");
                }
                if (go != null)
                {
                    _manager = go.GetComponent<GameScriptManager>();
                }
            }
            return _manager;
        }
        set
        {
            _manager = value;
        }
    }

    // 再生中にラベルに飛ぶ
    // NOTE : 実装が確定しない限り使用しないこと
    public string frameLabel {
        get
        {
            return _frameLabel;
        }
        set 
        {
            _frameLabel = value;
            if (string.IsNullOrEmpty(_frameLabel))
            {
                if (_addFrameLabel)
                {
                    _videoPlayer[0].frameReady -= OnVideoPlayerFrameReady;
                    _addFrameLabel = false;
                }
            }
            else
            {
                if (!_addFrameLabel)
                {
                    _videoPlayer[0].frameReady += OnVideoPlayerFrameReady;
                    _addFrameLabel = true;
                }
            }
        }
    }
    /// <summary>
    /// Same pattern as frameLabel, using player 0's loopPointReached event.
    /// </summary>
    public string loopLabel
    {
        get
        {
            return _loopLabel;
        }
        set 
        {
            _loopLabel = value;
            if (string.IsNullOrEmpty(_loopLabel))
            {
                if (_addLoopLabel)
                {
                    _videoPlayer[0].loopPointReached -= OnVideoPlayerLoop;
                    _addLoopLabel = false;
                }
            }
            else
            {
                if (!_addLoopLabel)
                {
                    _videoPlayer[0].loopPointReached += OnVideoPlayerLoop;
                    _addLoopLabel = true;
                }
            }
        }
    }
    void OnVideoPlayerFrameReady(VideoPlayer vp, long index)
    {
        // Reads the cached _manager field, so manager must already have been read or assigned.
        _manager.GotoAndPlay(frameLabel, gameObject);
    }

    void OnVideoPlayerLoop(VideoPlayer vp)
    {
        _manager.GotoAndPlay(loopLabel, gameObject);
    }

    /// <summary>
    /// Runs after Awake, so _videoPlayer[0] is already set by Init; re-adds the handlers that
    /// OnDisable removed, so labels set earlier keep working.
    /// </summary>
    void OnEnable()
    {
        if (!string.IsNullOrEmpty(_frameLabel))
        {
            if (!_addFrameLabel)
            {
                _videoPlayer[0].frameReady += OnVideoPlayerFrameReady;
                _addFrameLabel = true;
            }
        }
        if (!string.IsNullOrEmpty(_loopLabel))
        {
            if (!_addLoopLabel)
            {
                _videoPlayer[0].loopPointReached += OnVideoPlayerLoop;
                _addLoopLabel = true;
            }
        }
    }

    void OnDisable()
    {
        if (_addFrameLabel)
        {
            _videoPlayer[0].frameReady -= OnVideoPlayerFrameReady;
            _addFrameLabel = false;
        }
        if (_addLoopLabel)
        {
            _videoPlayer[0].loopPointReached -= OnVideoPlayerLoop;
            _addLoopLabel = false;
        }
    }

    void SetColor(Color col, int index)
    {
        // A Sprite target has one renderer and ignores index; Color.clear hides an output until
        // its player is prepared.
        switch (_targetType)
        {
            case VideoTarget.Sprite:
                _sprite.color = col;
                break;
            case VideoTarget.RawImage:
                _rawImage[index].color = col;
                break;
        }
    }
    void Show(bool s, int index)
    {
        switch (_targetType)
        {
            case VideoTarget.Sprite:
                _sprite.enabled = s;
                break;
            case VideoTarget.RawImage:
                _rawImage[index].enabled = s;
                break;
        }
    }

    /// <summary>
    /// Returns the player in the current slot, so with double buffering it changes after every
    /// loop.
    /// </summary>
    public VideoPlayer videoPlayer { get { return _videoPlayer[_currentIndex]; } }

    /// Movie管理
    /// 親のTransform
    public Transform parentTransform {
        // Falls back to the canvas of the cached _manager when no parent was assigned.
        get
        {
            if (_parent)
            {
                return _parent;
            }
            return _manager.canvas.transform;

        }
        set {
            _parent = value;
        }

    }
    public PlayMode playMode { get { return _playMode;} set { _playMode = value;} }
    public bool doubleBuffer { get { return _doubleBuffer; } }
    public bool doubleClip { get { return _doubleClip; } }
    public bool firstFrameDouble { get { return _firstFrameDouble; } }

    /// <summary>
    /// Polls every 0.01 seconds until the player reports frame 0, then ends; Update starts it by
    /// method name.
    /// </summary>
    IEnumerator RewindCheck(int index)
    {
        while (true) {
            yield return new WaitForSeconds(0.01f);
            if(_videoPlayer[index].frame == 0) {
                break;
            }
        }
    }

    void Update()
    {
        // Only StepByStep is driven here; AutoPlay relies on the VideoPlayer itself.
        if (playMode == PlayMode.StepByStep)
        {
            // フレームレートに応じてループを行う。
            if (IsPlay() && !IsPause())
            {
                _durationTime += Time.deltaTime;

                float frameRate = _videoPlayer[_currentIndex].frameRate;
                ulong frameCount = _videoPlayer[_currentIndex].frameCount;
                ulong frame = (ulong)_videoPlayer[_currentIndex].frame;
                bool loop = _videoPlayer[_currentIndex].isLooping;

                // Target frame from elapsed time: 0.5 s at 30 fps gives f = 15.
                ulong f = (ulong)(_durationTime * frameRate);

                // A frameCount of 0 means the clip is not yet usable, so preparation is restarted
                // and this Update ends.
                if (frameCount < 1)
                {
                    // 再設定
                    PrepareMovie();
                    return;
                }

                // frameCount is at least 1 from here on, so the modulo and frameCount - 1 below
                // cannot fail or wrap below zero.
                if (loop)
                {
                    // Wraps the target into the clip: with 60 frames, 2.1 s at 30 fps gives 63 %
                    // 60 = 3.
                    f = f % frameCount;

                    // Player is behind the target; at most one StepForward per Update, so it
                    // catches up over several frames.
                    if (frame < f)
                    {
                        if (_resetCount > 0)
                        {
                            _resetCount--;
                            // Countdown finished: with firstFrameDouble Image1 is shown again;
                            // otherwise the waiting player is sent back to frame 0.
                            if (_resetCount == 0)
                            {
                                if (firstFrameDouble)
                                {
                                    _rawImage[0].color = Color.white;
                                }
                                else
                                {
                                    _videoPlayer[_readyToResetIndex].frame = 0;
                                    StartCoroutine("RewindCheck", _readyToResetIndex);
                                }
                            }
                        }
                        if (_currentWorkFrame < f)
                        {
                            _videoPlayer[_currentIndex].StepForward();
                            _currentWorkFrame++;
                        }
                    }
                    else
                    {
                        // The wrapped target fell behind the player, so a cycle has ended;
                        // requiring _currentWorkFrame > 0 keeps this from firing again before
                        // stepping has resumed.
                        if (frame > f)
                        {
                            if (_currentWorkFrame > 0)
                            {
                                // frameCount分再生したら、先頭に戻る。
                                if (!string.IsNullOrEmpty(_loopLabel))
                                {
                                    _manager.GotoAndPlay(loopLabel, gameObject);
                                }

                                if (IsPlay() && !IsPause())
                                {
                                    // Hides Image1 while its player rewinds; the countdown of 1
                                    // shows it again on the next lagging Update.
                                    if (firstFrameDouble)
                                    {
                                        _rawImage[0].color = Color.clear;
                                        // １フレーム目を書き込む
                                        _videoPlayer[_currentIndex].frame = 0;
                                        _resetCount = 1;
                                    }
									else if (doubleBuffer)
	                                {
	                                    // The finished player waits for its rewind while the other
	                                    // takes over; Image1 is in front, so clearing it reveals
	                                    // Image2 when slot 1 is current. With 60 frames
	                                    // _resetCount is 30.
	                                    _readyToResetIndex = _currentIndex;
	                                    _currentIndex = (_currentIndex == 0) ? 1 : 0;
	                                    if (_currentIndex == 1)
	                                    {
	                                    _rawImage[0].color = Color.clear;
	                                    }
										else
	                                    {
                                        _rawImage[0].color = Color.white;
	                                    }
										// A one-frame clip has nothing to wait through, so the
										// finished player is rewound at once.
										if (frameCount < 2)
										{
											_resetCount = 0;
											_videoPlayer[_readyToResetIndex].frame = 0;
										}
										else
										{
		                                    _resetCount = (int)frameCount / 2;
		                                }
								   
	                                }
	                                else
	                                {
	                                    // Single buffer: the only player rewinds in place.
	                                    _videoPlayer[0].frame = 0;
	                                }
									// Starts the step count for the new cycle; _durationTime keeps
									// growing and the modulo above keeps f inside the clip.
									_currentWorkFrame = 0;
								}
                            }
                        }
                    }
                }
                else
                {
                    // Without looping, stepping stops once f reaches frameCount - 1; with 60
                    // frames that is f = 59.
                    if (f < frameCount - 1)
                    {
                        if (frame < f)
                        {
                            // 順次更新
                            _videoPlayer[_currentIndex].StepForward();
                            _currentWorkFrame++;
                        }
                    }
                    else if (!string.IsNullOrEmpty(_loopLabel))
                    {
                        // Called on each Update while the end is reached and a loop label is set.
                        _manager.GotoAndPlay(loopLabel, gameObject);
                    }
                }
            }
        }
    }
}
