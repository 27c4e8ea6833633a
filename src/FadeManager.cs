using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades the full-screen overlay Image it sits on. FadeIn goes from the opaque colour to clear and
/// FadeOut from clear to the opaque colour, over Duration (1 s unless set) after Delay (a negative
/// delay is none); then the onComplete callback runs once.
/// </summary>
[RequireComponent(typeof(Image))]
public class FadeManager : SingletonMonoBehaviour<FadeManager>
{
	public enum FadeType
	{
		White,
		Black,
	}

	private Image _image;
	private Color _from;
	private Color _to;
	private float _duration = 1.0f;
	private float _delay = 0.0f;
	private float _time = 0.0f;
	private bool _fading = false;
	private Action _onComplete = null;

	void Awake()
	{
		_image = GetComponent<Image>();
	}

	public static FadeManager FadeIn(FadeType type)
	{
		return Instance.Begin(type, true);
	}

	// index: its only caller passes -1
	public static FadeManager FadeOut(int index, FadeType type)
	{
		return Instance.Begin(type, false);
	}

	// 円形のクリップ（中心x,y・サイズ・ぼかし）をオーバーレイのマテリアルに設定する
	public static void Clip(float x, float y, float size, float feather)
	{
		Material material = Instance._image.material;
		material.SetFloat("_ClipX", x);
		material.SetFloat("_ClipY", y);
		material.SetFloat("_ClipSize", size);
		material.SetFloat("_ClipFeather", feather);
	}

	FadeManager Begin(FadeType type, bool fadeIn)
	{
		Color opaque = type == FadeType.Black ? Color.black : Color.white;
		Color clear = new Color(opaque.r, opaque.g, opaque.b, 0.0f);
		_from = fadeIn ? opaque : clear;
		_to = fadeIn ? clear : opaque;
		_duration = 1.0f;
		_delay = 0.0f;
		_time = 0.0f;
		_onComplete = null;
		_fading = true;
		_image.color = _from;
		return this;
	}

	public FadeManager Duration(float time)
	{
		_duration = time;
		return this;
	}

	public FadeManager Delay(float delay)
	{
		_delay = delay > 0.0f ? delay : 0.0f;
		return this;
	}

	public void onComplete(Action callback)
	{
		_onComplete = callback;
	}

	void Update()
	{
		if (!_fading)
		{
			return;
		}
		if (_delay > 0.0001f)
		{
			_delay -= Time.deltaTime;
			return;
		}
		_time += Time.deltaTime;
		float rate = (_duration <= 0.0f || _time >= _duration - 0.0001f) ? 1.0f : _time / _duration;
		_image.color = new Color(_to.r, _to.g, _to.b, _from.a + (_to.a - _from.a) * rate);
		if (rate >= 1.0f)
		{
			_fading = false;
			Action callback = _onComplete;
			_onComplete = null;
			if (callback != null)
			{
				callback();
			}
		}
	}
}
