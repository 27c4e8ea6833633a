/*
 * Checks tweens on scene objects and the zoom and tween script commands. Scene tweens are sampled
 * at fixed frame counts through StepTo, and Near allows 0.01 per axis.
 */
using UnityEngine;
using Xunit;

public class TweenTests
{
	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.InRange((actual - expected).x, -0.01f, 0.01f);
		Assert.InRange((actual - expected).y, -0.01f, 0.01f);
		Assert.InRange((actual - expected).z, -0.01f, 0.01f);
	}

	/// <summary>
	/// Steps until Time.frameCount reaches the target, so a frame already passed returns at once.
	/// </summary>
	static void StepTo(int frame)
	{
		while (Time.frameCount < frame) Player.Step();
	}

	[Fact]
	public void BasicsMovesBothCubesAndBackWithoutEnd()
	{
		Game.Start("stop\n");
		Transform a = Game.FindAll("Cube A").transform, b = Game.FindAll("Cube B").transform;
		// Cube A is at -5,2,0 at frame 61 and -3,0,0 at 121. Cube B is at 1,2,0 at both 61 and
		// 181, so it keeps going back and forth.
		StepTo(61);
		Near(new Vector3(-5, 2, 0), a.position);
		Near(new Vector3(1, 2, 0), b.position);
		StepTo(121);
		Near(new Vector3(-3, 0, 0), a.position);
		StepTo(181);
		Near(new Vector3(1, 2, 0), b.position);
	}

	[Fact]
	public void SequencesRisesTurnsFlattensAndYoyosFourTimes()
	{
		Game.Start("stop\n");
		Transform t = Game.FindAll("Target").transform;
		// Target's later samples show it alternating between 4,2,5 and 0,0,5 as it yoyos. By frame
		// 600 it rests at 0,0,5 with no rotation and unit scale.
		StepTo(61);
		Near(new Vector3(3, 2, 5), t.position);
		Near(new Vector3(0, 135, 0), t.eulerAngles);
		Near(Vector3.one, t.localScale);
		StepTo(121);
		Near(new Vector3(4, 2, 5), t.position);
		Near(new Vector3(1, 0.2f, 1), t.localScale);
		StepTo(241);
		Near(new Vector3(0, 0, 5), t.position);
		StepTo(361);
		Near(new Vector3(4, 2, 5), t.position);
		StepTo(600);
		Near(new Vector3(0, 0, 5), t.position);
		Near(Vector3.zero, t.eulerAngles);
		Near(Vector3.one, t.localScale);
	}

	[Fact]
	public void ZoomAndAnchorPosTween()
	{
		// zoom 0.5 1 takes the field of view from 60 to 30 and zoom 1 1 restores it. Meanwhile the
		// Panel tween reaches 100,-50, keeping x a whole number at 0.25 seconds.
		Game.Start(@"
zoom 0.5 1
tween Panel RectTransform AnchorPos 100 -50 0.5 1 Ease OutQuad
wait 1.5
zoom 1 1
");
		RectTransform panel = Game.Get<RectTransform>("Canvas/Panel");
		Player.Wait(0.25f);
		Assert.Equal(Mathf.Round(panel.anchoredPosition.x), panel.anchoredPosition.x);
		Assert.InRange(panel.anchoredPosition.x, 150, 300);
		Player.Wait(0.3f);
		Assert.Equal(new Vector2(100, -50), panel.anchoredPosition);
		Player.Wait(0.5f);
		Assert.Equal(30f, Camera.main.fieldOfView, 3);
		Player.Wait(1.6f);
		Assert.Equal(60f, Camera.main.fieldOfView, 3);
	}
}
