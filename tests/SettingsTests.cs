/*
 * Tests the ConfigrationManager singleton: first-start defaults, the resolution list and its
 * PlayerPrefs limit, and the numbered UI ports that change and save settings. It also covers
 * volume and mute, dot-by-dot camera size, window clamping, duplicate managers, and the settings
 * panel, cursor and background. Window edges come from Win32 GetActiveWindow and GetWindowRect, so
 * those checks need Windows.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
	/// <summary>
	/// Mirrors the Win32 RECT layout: four ints in the order left, top, right, bottom.
	/// </summary>
	struct Rect32 { public int left, top, right, bottom; }
	[DllImport("user32.dll")] static extern bool GetWindowRect(IntPtr hWnd, out Rect32 rect);
	[DllImport("user32.dll")] static extern IntPtr GetActiveWindow();

	static ConfigrationManager Config => ConfigrationManager.Instance;
	/// <summary>
	/// Flattens GetResolutions into width x height @ refresh rate text, so a whole list compares as
	/// one string.
	/// </summary>
	static string Sizes => string.Join(" ", Config.GetResolutions().Select(r => r.width + "x" + r.height + "@" + r.refreshRate));
	static Rect32 Window()
	{
		GetWindowRect(GetActiveWindow(), out Rect32 r);
		return r;
	}

	[Fact]
	public void FirstStartAppliesDefaultsAndKeepsModesWithinTheLimit()
	{
		Game.Start("stop\n");
		Assert.Equal(1280, Screen.width);
		Assert.Equal(720, Screen.height);
		Assert.False(Screen.fullScreen);
		Assert.Equal(1, QualitySettings.vSyncCount);
		Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
		Assert.Equal(0, QualitySettings.antiAliasing);
		Assert.Equal(AnisotropicFiltering.Disable, QualitySettings.anisotropicFiltering);
		Assert.Equal("1280x720@60 1366x768@60 1600x900@60 1920x1080@30 1920x1200@60", Sizes);

		// The array index is the ResolutionLimit value, and null entries are skipped. Limit 0 adds
		// 1024x768, limit 2 leaves only 1920x1080@60 and limit 4 only 1024x768@60.
		string[] expected = {
			"1280x720@60 1366x768@60 1600x900@60 1920x1080@30 1024x768@60 1920x1200@60",
			null,
			"1920x1080@60",
			null,
			"1024x768@60",
		};
		for (int limit = 0; limit < expected.Length; limit++)
		{
			if (expected[limit] == null) continue;
			PlayerPrefs.SetInt("ResolutionLimit", limit);
			PlayerPrefs.Save();
			// The limit is saved and the game restarted because the list is compared only after
			// the restart.
			Game.Restart();
			Assert.Equal(expected[limit], Sizes);
		}
	}

	[Fact]
	public void UiPortsChangeSaveAndApply()
	{
		Game.Start("stop\n");
		// The FullScreen port applies at once and saves 1 under FullScreenMode; port 7 set to
		// false leaves full screen on.
		Config.UpdateBoolData((int)ConfigUIBoolPortID.FullScreen, true);
		Assert.True(Screen.fullScreen);
		Assert.Equal(1, PlayerPrefs.GetInt("FullScreenMode", -1));
		Config.UpdateBoolData(7, false);
		Assert.True(Screen.fullScreen);

		// String list port 3 returns null, and index 0 of the Resolution port selects 1280x720.
		Assert.Null(Config.GetStringIDList(3));
		Config.UpdateStringIDCurrent((int)ConfigUIStringIDPortID.Resolution, 0);
		Assert.Equal(720, Screen.height);
	}

	[Fact]
	public void SettingsReachTheirFileWhenTheGameQuits()
	{
		Game.Start("stop\n");
		// The resolution value is width * 65536 + height: here 1600 above the low 16 bits and 900
		// within them. Width, height, BGM volume and mute all come back after the quit and
		// restart.
		Config.UpdateStringIDCurrent(0, 1600u * 65536 + 900);
		Config.SetVolume(ConfigrationManager.VolumeType.BGM, 0.25f);
		Config.MuteSound(true);
		Game.Run("click QuitButton", "wait 1");
		Game.Restart();
		Assert.Equal(1600, Screen.width);
		Assert.Equal(900, Screen.height);
		Assert.Equal(0.25f, Config.GetVolume(ConfigrationManager.VolumeType.BGM));
		Assert.True(Config.isMuteSound());
	}

	[Fact]
	public void NextResolutionStepsAndWraps()
	{
		Game.Start("stop\n");
		// The next size after 1280x720 is 1366 wide. After the last entry, 1920x1200, and for a
		// size not listed, such as 640x480, it returns the first, 1280.
		Resolution next = Config.GetNextResolution(1280, 720);
		Assert.Equal(1366, next.width);
		Assert.Equal(1280, Config.GetNextResolution(1920, 1200).width);
		Assert.Equal(1280, Config.GetNextResolution(640, 480).width);
	}

	[Fact]
	public void DotByDotSizesTheOrthographicCamera()
	{
		Game.Start("stop\n");
		Config.dotByDot = true;
		Camera.main.orthographic = true;
		// The bool port update reapplies the orthographic size: 720 / 256 = 2.8125, and 3.6 once
		// pixelsPerUnit is 0.
		Config.UpdateBoolData((int)ConfigUIBoolPortID.VSync, true);
		Assert.Equal(720f / 256f, Camera.main.orthographicSize);
		Config.pixelsPerUnit = 0;
		Config.UpdateBoolData((int)ConfigUIBoolPortID.VSync, true);
		Assert.Equal(3.6f, Camera.main.orthographicSize);
	}

	[Fact]
	public void WorkAreaAdjustClampsOnlyAWindowThatDoesNotFit()
	{
		Game.Start("stop\n");
		// At 1920x1200 the window first reaches bottom 1200, then within 0.1 seconds is clamped to
		// 0,0,1920,1040. A 1280x720 window is left alone.
		Config.UpdateStringIDCurrent(0, 1920u * 65536 + 1200);
		Assert.Equal(1200, Window().bottom);
		Player.Wait(0.1f);
		Rect32 r = Window();
		Assert.Equal((0, 0, 1920, 1040), (r.left, r.top, r.right, r.bottom));

		Config.UpdateStringIDCurrent(0, 1280u * 65536 + 720);
		Player.Wait(0.2f);
		Assert.Equal(720, Window().bottom);

		// After ShowPlayerWindow with each of states 6 and 3, a 1920x1200 window keeps bottom
		// 1200.
		foreach (int state in new[] { 6, 3 })
		{
			Player.ShowPlayerWindow(state);
			Config.UpdateStringIDCurrent(0, 1920u * 65536 + 1200);
			Player.Wait(0.2f);
			Assert.Equal(1200, Window().bottom);
		}
	}

	[Fact]
	public void ASecondManagerReappliesTheFirstAndDestroysItself()
	{
		Game.Start("stop\n");
		ConfigrationManager first = Config;
		Screen.SetResolution(800, 600, false);
		GameObject second = new GameObject("Settings2");
		// Adding a second manager at once restores the 1280 width over the 800x600 just set. By
		// the next step its object is destroyed and Instance is still the first.
		second.AddComponent<ConfigrationManager>();
		Assert.Equal(1280, Screen.width);
		Player.Step();
		Assert.True(second == null);
		Assert.Same(first, Config);
	}

	[Fact]
	public void SettingsUiShowsAndChangesTheSettings()
	{
		Game.Start("bgm title\nstop\n");
		Dropdown resolution = Game.Get<Dropdown>("Canvas/SettingsPanel/Resolution");
		Assert.Equal(new[] { "1280 x 720", "1366 x 768", "1600 x 900", "1920 x 1080", "1920 x 1200" }, resolution.options.Select(o => o.text));
		Assert.Equal(0, resolution.value);
		Game.Run("set Resolution 3");
		Assert.Equal(1920, Screen.width);

		Assert.True(Game.Get<Toggle>("Canvas/SettingsPanel/VSync").isOn);
		Game.Run("click VSync");
		Assert.Equal(0, QualitySettings.vSyncCount);

		// FullScreen applies only on release: after press and set it stays windowed, release turns
		// it on, and a drag to 0 turns it off.
		Game.Run("press FullScreen", "set FullScreen 1", "wait 0.2");
		Assert.False(Screen.fullScreen);
		Game.Run("release FullScreen");
		Assert.True(Screen.fullScreen);
		Game.Run("drag FullScreen 0", "wait 0.2");
		Assert.False(Screen.fullScreen);

		Assert.Equal(0.9f, Game.Get<Slider>("Canvas/SettingsPanel/BGMVolume").value);
		// BGM 0.5 times master 0.5 gives the playing title volume 0.25, and the BGM value is saved
		// as SoundVolume1.
		Game.Run("set BGMVolume 0.5", "set MasterVolume 0.5", "wait 0.1");
		Assert.Equal(0.5f, Config.GetVolume(ConfigrationManager.VolumeType.BGM));
		Assert.Equal(0.5f, PlayerPrefs.GetFloat("SoundVolume1", 0));
		Assert.Contains("Settings: AudioSource volume 0.25: title loop", Game.Screen);
	}

	[Fact]
	public void CursorTransparentClickAreaAndBackgroundColour()
	{
		Game.Start("TextOut 0 \"One\"\nstop\n");
		Game.Run("enter Resolution");
		Assert.Contains("Cursor: cursor/hand at (16, 16)", Game.Screen);
		Game.Run("press Resolution");
		Assert.Contains("Cursor: cursor/grab", Game.Screen);
		Game.Run("release Resolution");
		Assert.Contains("Cursor: cursor/hand", Game.Screen);
		Game.Run("exit Resolution");
		Assert.Contains("Cursor: default", Game.Screen);

		// Every ClipArea line on screen is a Button one. Clicking the message window's ClipArea
		// still leaves One in the text.
		Assert.DoesNotContain("ClipArea: ", Game.Screen.Replace("ClipArea: Button", ""));
		Game.Run("click MessageWindow/ClipArea");
		Assert.Equal("One", Game.Get<Text>("Canvas/MessageWindow/Text").text);

		Color bg = Camera.main.backgroundColor;
		// The Background image takes the camera's background colour with alpha forced to 1.
		Assert.Equal(new Color(bg.r, bg.g, bg.b, 1), Game.Get<Image>("Canvas/Background").color);
		Assert.False(Debug.unityLogger.logEnabled);
	}
}
