/*
 * Drives the message, choice and layout script commands end to end and checks the Canvas objects'
 * text, colour, position and activity. Each test writes a script with Game.Start, which restarts
 * the player and steps two frames. Time then passes only through Player.Wait, and input only
 * through Game.Click, so every assertion depends on the sum of the waits before it.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MessageTests
{
	static Text WindowText(string window) => Game.Get<Text>("Canvas/" + window + "/Text");
	/// <summary>
	/// Vertical offset of the window from its anchor, which the move effects change.
	/// </summary>
	static float WindowY(string window) => Game.Get<RectTransform>("Canvas/" + window).anchoredPosition.y;

	[Fact]
	public void TextOutWithEachEffect()
	{
		Game.Start(@"
TextOut 0 ""Plain""
wait 0.5
TextOut 0 ""Up"" effect MoveToUp 0
wait 1
TextOut 0 ""Fade"" effect FadeAlpha 0.5
wait 2
TextOut 0 ""Hide"" effect FadeAlphaHide 0
wait 1
TextOut 0 ""Away"" effect MoveToUpAndHide 0
wait 1
HideMessageWindow 0
");
		Assert.True(Game.FindAll("Canvas/MessageWindow").activeSelf);
		// The waits add up, so the checks fall at 0.2, 0.5, 1.5, 1.9, 2.05, 2.65, 3.75, 4.35, 5.35
		// and 5.85 s, against script lines that start at 0, 0.5, 1.5, 3.5, 4.5 and 5.5 s;
		// Wait(0.2f) runs 12 frames of 1/60 s.
		Player.Wait(0.2f);
		Assert.Equal("Plain", WindowText("MessageWindow").text);
		Player.Wait(0.3f);
		// The assertions expect MoveToUp to start the window 32 units below its resting -250 with
		// clear text, and MoveToUpAndHide to end 32 units above it.
		Assert.Equal(-282, WindowY("MessageWindow"));
		Assert.Equal(0, WindowText("MessageWindow").color.a);
		Player.Wait(1f);
		Assert.Equal(-250, WindowY("MessageWindow"));
		Assert.Equal(Color.white, WindowText("MessageWindow").color);
		Player.Wait(0.4f);
		Assert.Equal(Color.white, WindowText("MessageWindow").color);
		Player.Wait(0.15f);
		Assert.InRange(WindowText("MessageWindow").color.a, 0f, 0.2f);
		Player.Wait(0.6f);
		Assert.Equal(Color.white, WindowText("MessageWindow").color);
		Assert.Equal(-250, WindowY("MessageWindow"));
		Player.Wait(1.1f);
		Assert.InRange(WindowText("MessageWindow").color.a, 0.3f, 0.7f);
		Player.Wait(0.6f);
		Assert.Equal(Color.clear.a, WindowText("MessageWindow").color.a);
		Player.Wait(1f);
		Assert.Equal(-218, WindowY("MessageWindow"));
		Assert.Equal(0, WindowText("MessageWindow").color.a);
		Player.Wait(0.5f);
		Assert.False(Game.FindAll("Canvas/MessageWindow").activeSelf);
	}

	[Fact]
	public void FontColourAlphaFaceAndSize()
	{
		Game.Start(@"
TextOut 0 ""Styled""
font 0 color 1 0 0 alpha 0.5 size 30 face font/serif
wait 0.5
font 0 defaultColor
");
		Text text = WindowText("MessageWindow");
		Assert.Equal(new Color(1, 0, 0, 0.5f), text.color);
		Assert.Equal(30, text.fontSize);
		Assert.Equal("font/serif", text.font.name);
		// 0.6 s passes the script's 0.5 s wait, so defaultColor has run and replaced the red,
		// half-transparent colour with white.
		Player.Wait(0.6f);
		Assert.Equal(Color.white, text.color);
	}

	[Fact]
	public void ShowMessageTypesPagesAndScrolls()
	{
		string longText = string.Join(" ", System.Linq.Enumerable.Repeat("This sentence fills the box.", 12));
		// ShowMessage missing names a file that was never written, yet the script still goes on to
		// talk. The talk file is tab-separated under a header row; its third row's escaped \n
		// becomes line breaks, and its Window value of 1 sends it to ScrollWindow.
		Game.Start("ShowMessage missing\nShowMessage talk\nstop\n", "book", longText, "talk",
			"Text\tName\tFace\tWindow\nHello there.\tAlice\tface/alice\t0\n" + longText + "\tBob\tface/bob\t0\nOne\\nTwo\\nThree\\nFour\\nFive\tCarol\t\t1\n");
		Text text = WindowText("MessageWindow");
		Assert.Equal("Alice", Game.Get<Text>("Canvas/MessageWindow/Name").text);
		Assert.Equal("face/alice", Game.Get<Image>("Canvas/MessageWindow/Face").sprite.name);
		Player.Wait(0.1f);
		Assert.Equal("Hel", text.text);
		Player.Wait(0.5f);
		Assert.Equal("Hello there.", text.text);

		Game.Click("MessageWindow/ClipArea");
		Assert.Equal("Bob", Game.Get<Text>("Canvas/MessageWindow/Name").text);
		Game.Click("MessageWindow/ClipArea");
		string page1 = text.text;
		// longText is 12 copies of a 28-character sentence joined by spaces, 347 characters in
		// all: the first page of three 83-character lines holds 249, which leaves 98 for the next
		// page.
		Assert.Equal(83 * 3, page1.Length);
		Assert.StartsWith(page1, longText);
		Game.Click("MessageWindow/ClipArea");
		Game.Click("MessageWindow/ClipArea");
		Assert.Equal(longText.Substring(83 * 3), text.text);

		Game.Click("MessageWindow/ClipArea");
		Assert.True(Game.FindAll("Canvas/ScrollWindow").activeSelf);
		Assert.Equal("Carol", Game.Get<Text>("Canvas/ScrollWindow/Name").text);
		Text scroll = WindowText("ScrollWindow");
		Player.Wait(0.6f);
		Assert.Equal("One \nTwo \nThree ", scroll.text);
		Game.Click("ScrollWindow/ClipArea");
		Player.Wait(0.1f);
		Assert.StartsWith("Two \nThree \nF", scroll.text);
		Player.Wait(0.5f);
		Assert.Equal("Three \nFour \nFive", scroll.text);

		// A loaded file's last line still shows all its pages.
		Game.Get<MessageWindowManager>("MainLoop").ShowMessageWindow(0, "book");
		Game.Click("MessageWindow/ClipArea");
		Game.Click("MessageWindow/ClipArea");
		Game.Click("MessageWindow/ClipArea");
		Assert.Equal(longText.Substring(83 * 3), text.text);
	}

	[Fact]
	public void ChoiceJumpsToItsLabelOnly()
	{
		Game.Start(@"
Choice *a prefab/ChoiceButton 0 0 ""Go A""
Choice *b prefab/ChoiceButton 0 -60 ""Go B""
stop
*a
ClearChoices
ShowObject Menu1
stop
*b
ClearChoices
ShowObject Menu2
stop
*other
HideObject Panel
");
		Assert.Contains("Canvas/ChoiceButton(Clone): Button selected", Game.Screen);
		// While the choices wait, a jump to another label returns false and leaves Panel shown;
		// once a choice has been clicked, the same jump runs.
		Assert.False(Game.Script.GotoAndPlay("other", null));
		Assert.True(Game.FindAll("Canvas/Panel").activeSelf);
		Game.Click("Go B");
		Assert.True(Game.FindAll("Canvas/Menu2").activeSelf);
		Assert.False(Game.FindAll("Canvas/Menu1").activeSelf);
		Assert.Null(Game.Find("Go A"));
		Game.Script.GotoAndPlay("other", null);
		Assert.False(Game.FindAll("Canvas/Panel").activeSelf);
	}

	[Fact]
	public void MenuPositionAndSize()
	{
		Game.Start(@"
menu Menu2
position Panel 10 20
position Plane 1 2 3
size Panel 50 60
size Plane 2 3
");
		Assert.True(Game.FindAll("Canvas/Menu2").activeSelf);
		Assert.False(Game.FindAll("Canvas/Menu1").activeSelf);
		RectTransform panel = Game.Get<RectTransform>("Canvas/Panel");
		Assert.Equal(new Vector2(10, 20), panel.anchoredPosition);
		Assert.Equal(new Vector2(50, 60), panel.sizeDelta);
		Transform plane = Game.FindAll("Plane").transform;
		Assert.Equal(new Vector3(1, 2, 3), plane.position);
		// size on a 3D object sets the x and y of its scale and leaves z at 1.
		Assert.Equal(new Vector3(2, 3, 1), plane.localScale);
	}
}
