/*
 * Awake creates three AudioSources on this object: a looping one for BGM, one for sound effects
 * and one for system sounds. Their volumes are recomputed at once and every frame, so changes in
 * ConfigrationManager reach sounds already playing. BGM is tracked by its key, so IsPlay and Stop
 * act only when given the current key. Effects use PlayOneShot, so they can overlap on one source.
 */
using UnityEngine;

/// <summary>
/// BGM (looped), sound effects and system sounds (once each), each at its channel's volume from
/// ConfigrationManager times Master, silent when muted.
/// </summary>
public class ELSoundManager : SingletonMonoBehaviour<ELSoundManager>
{
	[SerializeField][Tooltip("PlaySoundEffectIDで鳴らす効果音")]
	public AudioClip[] soundEffects;
	[SerializeField][Tooltip("PlaySystemSoundIDで鳴らすシステム音")]
	public AudioClip[] systemSounds;

	private AudioSource _bgmSource;
	private AudioSource _seSource;
	private AudioSource _systemSource;
	private string _bgmKey = string.Empty;

	void Awake()
	{
		_bgmSource = gameObject.AddComponent<AudioSource>();
		_bgmSource.loop = true;
		_seSource = gameObject.AddComponent<AudioSource>();
		_systemSource = gameObject.AddComponent<AudioSource>();
		UpdateVolumes();
	}

	// 音量とMuteの変更を再生中の音に反映する
	void Update()
	{
		UpdateVolumes();
	}

	void UpdateVolumes()
	{
		_bgmSource.volume = GetVolume(ConfigrationManager.VolumeType.BGM);
		_seSource.volume = GetVolume(ConfigrationManager.VolumeType.SoundEffect);
		_systemSource.volume = GetVolume(ConfigrationManager.VolumeType.System);
	}

	float GetVolume(ConfigrationManager.VolumeType type)
	{
		ConfigrationManager config = ConfigrationManager.Instance;
		// With no ConfigrationManager instance, every channel is silent.
		if (config == null || config.isMuteSound())
		{
			return 0.0f;
		}
		// For example, BGM 0.8 times Master 0.5 plays at 0.4.
		return config.GetVolume(type) * config.GetVolume(ConfigrationManager.VolumeType.Master);
	}

	// keyのクリップをResourcesから読み込んでループ再生
	public void PlayBGM(string key)
	{
		AudioClip clip = Resources.Load(key) as AudioClip;
		// A key that is missing or not audio leaves the current BGM playing as it was.
		if (clip != null)
		{
			_bgmKey = key;
			_bgmSource.clip = clip;
			_bgmSource.Play();
		}
	}

	public bool IsPlay(string key)
	{
		return _bgmSource.isPlaying && _bgmKey == key;
	}

	public void Stop(string key)
	{
		if (_bgmKey == key)
		{
			_bgmSource.Stop();
			_bgmKey = string.Empty;
		}
	}

	public void PlaySoundEffect(string key)
	{
		AudioClip clip = Resources.Load(key) as AudioClip;
		if (clip != null)
		{
			_seSource.PlayOneShot(clip);
		}
	}

	public void PlaySoundEffectID(int id)
	{
		// IDs out of range are ignored without a sound.
		if (id >= 0 && id < soundEffects.Length)
		{
			_seSource.PlayOneShot(soundEffects[id]);
		}
	}

	public void PlaySystemSoundID(int id)
	{
		if (id >= 0 && id < systemSounds.Length)
		{
			_systemSource.PlayOneShot(systemSounds[id]);
		}
	}
}
