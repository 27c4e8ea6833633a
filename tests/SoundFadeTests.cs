/*
 * Checks BGM and sound effects on the Settings object's audio sources, and the fade command's
 * overlay and timing. Bgm takes the first AudioSource on Settings. Game.Screen lists each source
 * with its volume, clip, and loop or once.
 */
using UnityEngine;
using Xunit;

public class SoundFadeTests
{
	static AudioSource Bgm => (AudioSource)Game.FindAll("Settings").GetComponents(typeof(AudioSource))[0];

	[Fact]
	public void BgmLoopsOnceStartedAndStops()
	{
		// The second bgm title does not restart the track: at 0.55 seconds its time is 0.5 to 0.6.
		// The click effect is gone half a second after it starts.
		Game.Start(@"
bgm title
wait 0.5
bgm title
wait 0.5
bgm stop
sound click
stop
");
		Assert.Contains("Settings: AudioSource volume 0.9: title loop", Game.Screen);
		Player.Wait(0.55f);
		Assert.InRange(Bgm.time, 0.5f, 0.6f);
		Player.Wait(0.5f);
		Assert.False(Bgm.isPlaying);
		Assert.Contains("Settings: AudioSource volume 1: click once", Game.Screen);
		Player.Wait(0.5f);
		Assert.DoesNotContain("click once", Game.Screen);

		// With no BGM started by the script, "bgm stop" stops "BG".
		Game.Start("stop\n*other\nbgm stop\n");
		ELSoundManager.Instance.PlayBGM("BG");
		Player.Step();
		Assert.True(Bgm.isPlaying);
		Game.Script.GotoAndPlay("other", null);
		// The assertion follows GotoAndPlay directly, so the bgm stop has run within that call.
		Assert.False(Bgm.isPlaying);
	}

	[Fact]
	public void SoundIdsFromButtonsAndVolumeChangesReachThePlayingBgm()
	{
		Game.Start("bgm title\nstop\n");
		Game.Click("SoundEffectButton");
		Game.Click("SystemSoundButton");
		Assert.Contains("Settings: AudioSource volume 1: se_ok once", Game.Screen);
		Assert.Contains("Settings: AudioSource volume 0.75: system_beep once", Game.Screen);

		// Master 0.5 scales the title's 0.9 to 0.45, and mute brings it to 0.
		ConfigrationManager.Instance.SetVolume(ConfigrationManager.VolumeType.Master, 0.5f);
		Player.Step();
		Assert.Equal(0.45f, Bgm.volume, 4);
		ConfigrationManager.Instance.MuteSound(true);
		Player.Step();
		Assert.Equal(0f, Bgm.volume);
	}

	[Fact]
	public void FadesHoldTheScriptUntilTheyEnd()
	{
		// Each fade holds the next line until it ends: Menu1 shows only once fade out finishes at
		// 0.5 seconds, and Menu2 at 1.0 with the overlay white.
		Game.Start(@"
fade out black 0.5
ShowObject Menu1
fade in black 0.5
ShowObject Menu2
fade in white 1 0.5
HideObject Panel
fade clip 0.3 0.1
HideObject Menu1
fade in
HideObject Menu2
");
		UnityEngine.UI.Image overlay = Game.Get<UnityEngine.UI.Image>("Canvas/Fade");
		Player.Wait(0.25f);
		Assert.InRange(overlay.color.a, 0.4f, 0.6f);
		Assert.False(Game.FindAll("Canvas/Menu1").activeSelf);
		Player.Wait(0.25f);
		Assert.True(Game.FindAll("Canvas/Menu1").activeSelf);
		Assert.Equal(Color.black, overlay.color);
		Player.Wait(0.5f);
		Assert.True(Game.FindAll("Canvas/Menu2").activeSelf);
		Assert.Equal(Color.white, overlay.color);
		// White holds until at least 1.45 seconds and is half faded at 1.95 with Panel still
		// shown. By 2.55 the overlay is clear and the later hides have run.
		Player.Wait(0.45f);
		Assert.Equal(Color.white, overlay.color);
		Player.Wait(0.5f);
		Assert.InRange(overlay.color.a, 0.4f, 0.6f);
		Assert.True(Game.FindAll("Canvas/Panel").activeSelf);
		Player.Wait(0.6f);
		Assert.Equal(0f, overlay.color.a);
		Assert.False(Game.FindAll("Canvas/Panel").activeSelf);
		Assert.False(Game.FindAll("Canvas/Menu1").activeSelf);
		Assert.False(Game.FindAll("Canvas/Menu2").activeSelf);
		Assert.Contains("material _ClipX=0 _ClipY=0 _ClipSize=0.3 _ClipFeather=0.1", Game.Screen);
	}
}
