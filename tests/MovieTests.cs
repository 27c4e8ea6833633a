/*
 * Drives the movie script command end to end. Each test starts a script with Game.Start, moves
 * time on with Player.Wait or Player.Step, and jumps to labels with Game.Script.GotoAndPlay. It
 * then checks the EventMovie or EventMovieDouble clones, their VideoPlayer and RawImage, and
 * script variables. The two helpers find clones by name in different ways. Count also sees
 * inactive objects, while Video only reaches active ones.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

public class MovieTests
{
	/// <summary>
	/// Resources.FindObjectsOfTypeAll includes inactive objects, so a count of zero means no clone
	/// of that name is loaded, not merely that none is visible.
	/// </summary>
	static int Count(string name) => Resources.FindObjectsOfTypeAll(typeof(GameObject)).Count(o => o.name == name);
	/// <summary>
	/// GameObject.Find returns null for a missing or inactive object, so this throws
	/// NullReferenceException when the clone is absent instead of returning null.
	/// </summary>
	static VideoPlayer Video(string name) => GameObject.Find(name).GetComponent<VideoPlayer>();

	[Fact]
	public void MoviePlaysStepByStepAndLoopsWhileASecondIsRefused()
	{
		// Plays intro at x 100, y 50, size 320 by 180, then stops; label *again asks for a second
		// movie at 0,0 sized 10 by 10.
		Game.Start("movie intro 100 50 320 180\nstop\n*again\nmovie intro 0 0 10 10\n");
		RectTransform movie = Game.Get<RectTransform>("Canvas/EventMovie(Clone)");
		Assert.Equal(new Vector2(100, 50), movie.anchoredPosition);
		Assert.Equal(new Vector2(320, 180), movie.sizeDelta);
		// After one second the frame is 27 to 30 while isPlaying is false, so the movie advances
		// with game time without the VideoPlayer playing on its own.
		Player.Wait(1);
		Assert.InRange(Video("EventMovie(Clone)").frame, 27, 30);
		Assert.False(Video("EventMovie(Clone)").isPlaying);
		// At 2.5 seconds in all the frame is back to 12 to 15, so the movie wrapped to its start
		// rather than halting at the end.
		Player.Wait(1.5f);
		Assert.InRange(Video("EventMovie(Clone)").frame, 12, 15);
		// The second movie is refused: one clone remains, and it still sits at 100,50 instead of
		// 0,0.
		Game.Script.GotoAndPlay("again", null);
		Player.Step();
		Assert.Equal(1, Count("EventMovie(Clone)"));
		Assert.Equal(new Vector2(100, 50), movie.anchoredPosition);
	}

	[Fact]
	public void DoubleBufferIntervalEnterFrameAndParent()
	{
		// The first movie uses the double option, jumps to *looped at each loop and goes under
		// Panel; the second jumps to *frame on every frame.
		Game.Start(@"
movie intro 0 0 320 180 double interval *looped parent Panel
movie loop 0 0 320 180 enterframe *frame
stop
*looped
$loops = $loops + 1
stop
*frame
$frames = $frames + 1
stop
*single
movie loop stop
movie loop 0 0 10 10 double
");
		// The path runs through Canvas/Panel, which shows that the parent option moved the clone
		// under Panel.
		GameObject twin = Game.FindAll("Canvas/Panel/EventMovieDouble(Clone)");
		RawImage image1 = twin.transform.Find("Image1").GetComponent<RawImage>();
		Player.Wait(1);
		// Image1 is white here, clear after the first loop and white again after the second, so
		// its colour flips once per loop.
		Assert.Equal(Color.white, image1.color);
		// $frames rises once per frame of the enterframe movie, matching the 27 to 30 frames seen
		// after one second.
		Assert.InRange(Game.Var("$frames"), 27, 30);
		Player.Wait(1.1f);
		Assert.Equal(1, Game.Var("$loops"));
		Assert.Equal(Color.clear, image1.color);
		Player.Wait(2);
		Assert.Equal(2, Game.Var("$loops"));
		Assert.Equal(Color.white, image1.color);

		// With moviePrefab[1] set to null, *single stops loop and asks for a double movie again.
		// The test expects two clones in all, exactly one of them plain.
		Game.Script.moviePrefab[1] = null;
		Game.Script.GotoAndPlay("single", null);
		Player.Step();
		Assert.Equal(2, Count("EventMovie(Clone)") + Count("EventMovieDouble(Clone)"));
		Assert.Equal(1, Count("EventMovie(Clone)"));
	}

	[Fact]
	public void ExclusiveMovieStopsTheOthers()
	{
		// loop starts with serial, and half a second later intro starts with exclusive. Unlike the
		// refusal in the first test, both clones exist at 0.55 seconds.
		Game.Start("movie loop 0 0 10 10 serial\nwait 0.5\nmovie intro 0 0 10 10 exclusive\n");
		Player.Wait(0.55f);
		Assert.Equal(2, Count("EventMovie(Clone)"));
		// By 0.75 seconds only intro's clone is left, so starting it with exclusive removed the
		// other movie.
		Player.Wait(0.2f);
		Assert.Equal(1, Count("EventMovie(Clone)"));
		Assert.Equal("intro", Video("EventMovie(Clone)").clip.name);
	}

	[Fact]
	public void StopPauseResumeAndStopAll()
	{
		Game.Start(@"
movie intro 0 0 10 10
movie loop 0 0 10 10 parent Panel
stop
*pause
movie intro pause
stop
*resume
movie intro resume
stop
*stopifpause
movie all stop if pause
stop
*stop
movie loop stop
stop
*all
movie intro 0 0 10 10
movie loop 0 0 10 10
movie all stop
");
		Player.Wait(0.5f);
		Game.Script.GotoAndPlay("pause", null);
		// The frame is read straight after GotoAndPlay, which the test relies on to have run the
		// pause command within the call.
		long paused = Video("Canvas/EventMovie(Clone)").frame;
		Player.Wait(0.5f);
		Assert.Equal(paused, Video("Canvas/EventMovie(Clone)").frame);
		Game.Script.GotoAndPlay("resume", null);
		Player.Wait(0.5f);
		Assert.True(Video("Canvas/EventMovie(Clone)").frame > paused);

		// Pausing intro and then running *stopifpause removes only the paused clone under Canvas;
		// the loop clone under Panel stays.
		Game.Script.GotoAndPlay("pause", null);
		Game.Script.GotoAndPlay("stopifpause", null);
		Player.Step();
		Assert.Null(GameObject.Find("Canvas/EventMovie(Clone)"));
		Assert.Equal(1, Count("EventMovie(Clone)"));
		// The texture is kept so it can be checked after stop. Unity's == reports a destroyed
		// object as null, so the assertion shows that stopping released it.
		Texture texture = Game.Get<RawImage>("Canvas/Panel/EventMovie(Clone)").texture;
		Game.Script.GotoAndPlay("stop", null);
		Player.Step();
		Assert.Equal(0, Count("EventMovie(Clone)"));
		Assert.True(texture == null);
		// *all starts two movies and stops all of them before the next step ends.
		Game.Script.GotoAndPlay("all", null);
		Player.Step();
		Assert.Equal(0, Count("EventMovie(Clone)"));
	}

	[Fact]
	public void AutoPlayPrefabPlaysByItselfAndDebugInfoPausesAndSteps()
	{
		// The script waits at stop so the prefab's playMode can be switched to AutoPlay before *go
		// spawns the movie.
		Game.Start("stop\n*go\nmovie intro 0 0 10 10 interval *looped\nstop\n*looped\n$loops = $loops + 1\n");
		((GameObject)Resources.Load("prefab/EventMovie")).GetComponent<ELMovieControl>().playMode = ELMovieControl.PlayMode.AutoPlay;
		Game.Script.GotoAndPlay("go", null);
		Player.Wait(1);
		VideoPlayer video = Video("EventMovie(Clone)");
		// In AutoPlay the VideoPlayer reports isPlaying, unlike the stepped movies in the earlier
		// tests.
		Assert.True(video.isPlaying);
		Assert.InRange(video.frame, 28, 30);
		Player.Wait(1.1f);
		Assert.Equal(1, Game.Var("$loops"));
		long frame = video.frame;
		// Clicking DebugInfoButton pauses the video and moves it exactly one frame on; the half
		// second after that adds no frames.
		Game.Click("DebugInfoButton");
		Assert.False(video.isPlaying);
		Assert.Equal(frame + 1, video.frame);
		Player.Wait(0.5f);
		Assert.Equal(frame + 1, video.frame);
	}

	[Fact]
	public void PauseStopsMarkedObjectsAndChoicesPauseUntilCleared()
	{
		Game.Start(@"
movie intro 0 0 10 10
wait 0.5
pause on
wait 1
pause off
stop
*choice
Choice *x prefab/ChoiceButton 0 0 ""X""
stop
*x
ClearChoices
");
		// pause on at 0.5 seconds freezes the movie until pause off at 1.5 seconds. The frames are
		// equal at 0.6 and 1.4 seconds, and higher again at 1.7.
		Player.Wait(0.6f);
		long frame = Video("EventMovie(Clone)").frame;
		Player.Wait(0.8f);
		Assert.Equal(frame, Video("EventMovie(Clone)").frame);
		Player.Wait(0.3f);
		Assert.True(Video("EventMovie(Clone)").frame > frame);

		// Showing a choice disables the MovieTest on Plane, and ClearChoices, reached by clicking
		// X, enables it again.
		MovieTest movieTest = Game.Get<MovieTest>("Plane");
		Game.Script.GotoAndPlay("choice", null);
		Assert.False(movieTest.enabled);
		Game.Click("X");
		Assert.True(movieTest.enabled);
	}

	[Fact]
	public void MovieTestKeysPlayPauseStopAndNextOnAPlaneAndARawImage()
	{
		Game.Start("stop\n");
		// The screen stays inactive while reflection sets the private mode field and the movies
		// array, so the component's start-up callbacks see those values on SetActive(true).
		GameObject screen = new GameObject("MovieScreen", typeof(RectTransform));
		screen.SetActive(false);
		screen.AddComponent<RawImage>();
		MovieTest test = screen.AddComponent<MovieTest>();
		System.Reflection.FieldInfo mode = typeof(MovieTest).GetField("mode", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		// Enum.ToObject sets mode by its underlying value 1, without naming the enum type.
		mode.SetValue(test, System.Enum.ToObject(mode.FieldType, 1));
		var movies = new[] { new MovieTexture("movietexture/third", 64, 64), new MovieTexture("movietexture/fourth", 64, 64) };
		Scene.SetField(test, "movies", movies);
		screen.SetActive(true);
		Player.Step();

		// key s toggles playing on both the Plane's MeshRenderer and this RawImage, and key q
		// leaves nothing playing. key n moves each to its next movie, and a second n wraps the
		// Plane back to first.
		Game.Run("key s");
		Assert.Contains("Plane: MeshRenderer texture movietexture/first playing", Game.Screen);
		Assert.Contains("MovieScreen: RawImage movietexture/third playing", Game.Screen);
		Game.Run("key s");
		Assert.DoesNotContain("playing", Game.Screen);
		Game.Run("key s", "key q");
		Assert.DoesNotContain("playing", Game.Screen);
		Game.Run("key n");
		Assert.Contains("Plane: MeshRenderer texture movietexture/second pos", Game.Screen);
		Assert.Contains("MovieScreen: RawImage movietexture/fourth", Game.Screen);
		Assert.True(movies[1].loop);
		Game.Run("key n");
		Assert.Contains("Plane: MeshRenderer texture movietexture/first pos", Game.Screen);
	}
}
