/*
 * Checks the script language run by Game.Start: assignments and arithmetic, conditional and
 * relative jumps, waits, arrays, string functions, show and hide commands, saved variables and the
 * scene's button hooks. Each test starts a script and passes time with Player.Wait when the script
 * waits. It then reads results through Game.Var, Game.FindAll on Canvas paths, and Player.errors.
 */
using UnityEngine;
using Xunit;

public class ScriptTests
{
	[Fact]
	public void MainScriptSetsVariablesAndBranches()
	{
		// The branch to *big must be taken, and the ShowObject Menu2 after the final stop must
		// never run.
		Game.Start(@"
$n = 2 * (3 + 1)
$word = ""hello""
if $n >= 8 && $word == 5 goto *big
ShowObject Menu2
stop
*big
ShowObject Menu1
HideObject Panel
stop
ShowObject Menu2
");
		Assert.True(Game.FindAll("Canvas/Menu1").activeSelf);
		Assert.False(Game.FindAll("Canvas/Menu2").activeSelf);
		Assert.False(Game.FindAll("Canvas/Panel").activeSelf);
		Assert.Empty(Player.errors);
	}

	[Fact]
	public void LocalScriptBesideTheDataFolderWinsAndAMissingScriptDoesNothing()
	{
		Game.Start("ShowObject Menu2\n");
		// A main.txt written one folder above Game.Data replaces the script given to Game.Start
		// once the game restarts.
		System.IO.File.WriteAllText(System.IO.Path.Combine(Game.Data, "..", "main.txt"), "ShowObject Menu1\n");
		Game.Restart();
		Assert.True(Game.FindAll("Canvas/Menu1").activeSelf);
		Assert.False(Game.FindAll("Canvas/Menu2").activeSelf);
		// Starting a script name that has no file adds no error within 0.1 seconds.
		Game.Script.StartMainScript("missing", true);
		Player.Wait(0.1f);
		Assert.Empty(Player.errors);
	}

	[Fact]
	public void LoopsJumpsWaitsAndStringFunctions()
	{
		// goto +2 skips ShowObject Menu2 and lands on the array block, so the offset counts from
		// the goto line itself. The quotes keep light blue as one element.
		Game.Start(@"
$i = 0
*loop
$i = $i + 1
if $i < 3 goto *loop
goto +2
ShowObject Menu2
$a[] =
red green ""light blue""
]
$s = ""abc""
$f = find array $a ""light blue""
$c = strcmp $s ""abd""
$ch = at $s 1
$x = $a[1]
$len = 0 + $x
$o = %Panel
HideObject $o
wait 0.5
ShowObject Menu1
goto -3
");
		Assert.Equal(3, Game.Var("$i"));
		Assert.False(Game.FindAll("Canvas/Menu2").activeSelf);
		// find returns 2 for light blue, so indices start at 0; at $s 1 likewise gives 'b' from
		// abc.
		Assert.Equal(2, Game.Var("$f"));
		Assert.Equal(-1, Game.Var("$c"));
		Assert.Equal('b', Game.Var("$ch"));
		// $x is green, and 0 + $x gives 5, its length.
		Assert.Equal(5, Game.Var("$len"));
		Assert.False(Game.FindAll("Canvas/Panel").activeSelf);
		// Menu1 shows only after the half-second wait.
		Player.Wait(0.4f);
		Assert.False(Game.FindAll("Canvas/Menu1").activeSelf);
		Player.Wait(0.2f);
		Assert.True(Game.FindAll("Canvas/Menu1").activeSelf);
		// "goto -3" went back to the wait: Menu1 is hidden by nothing, and the wait runs again.
		Assert.True(Game.Script.IsInvoking("Play"));
	}

	/// <summary>
	/// Worked cases show that division and modulo by zero contribute 0, as in 'A' + 1 / 0 = 65 and
	/// 7 % 0 + 3 = 3. The fractional results 3.5 and 3.6 both read back as 4.
	/// </summary>
	[Theory]
	[InlineData("7 % 2 + 10 / 4", 4)]
	[InlineData("(1 + 2) * -3", -9)]
	[InlineData("(1 < 2 && 3 > 4) || 5 > 4", 1)]
	[InlineData("6 & 3 | 8 ^ 1", 11)]
	[InlineData("'A' + 1 / 0", 65)]
	[InlineData("5--1 - 2.4", 4)]
	[InlineData("1 <= 2 == 1", 1)]
	[InlineData("7 % 0 + 3", 3)]
	public void ExpressionSyntax(string expression, int expected)
	{
		Game.Start("$r = " + expression + "\nstop\n");
		Assert.Equal(expected, Game.Var("$r"));
	}

	[Fact]
	public void ShowObjectsShowsHiddenObjectsByName()
	{
		Game.Start(@"
HideObjects 2 Panel Background
wait 0.1
ShowObjects 2 Panel Background
");
		Assert.False(Game.FindAll("Canvas/Panel").activeSelf);
		Assert.False(Game.FindAll("Canvas/Background").activeSelf);
		Player.Wait(0.2f);
		Assert.True(Game.FindAll("Canvas/Panel").activeSelf);
		Assert.True(Game.FindAll("Canvas/Background").activeSelf);
	}

	[Fact]
	public void SavedVariablesOutlastARestart()
	{
		Game.Start(@"
$score = 10
$flag = 1
SaveVariables save
$score = 99
$flag = 0
LoadVariables save
stop
");
		Assert.Equal(10, Game.Var("$score"));
		Assert.Equal(1, Game.Var("$flag"));
		// The quit takes effect within a second of clicking QuitButton. The restarted script sets
		// $score to 5 and loads it back to 10, so the save outlived the quit.
		Game.Click("QuitButton");
		Player.Wait(1);
		Assert.True(Player.isQuitting);

		Game.Write("main", "$score = 5\nLoadVariables save\nstop\n");
		Game.Restart();
		Assert.Equal(10, Game.Var("$score"));
		Assert.Equal(1, Game.Var("$flag"));
	}

	[Fact]
	public void LoadingWithNothingSavedLeavesNoIntegers()
	{
		Game.Start("$score = 3\nLoadVariables save\nstop\n");
		// With nothing saved under that name, LoadVariables leaves $score at int.MinValue rather
		// than 3.
		Assert.Equal(int.MinValue, Game.Var("$score"));
	}

	[Fact]
	public void ButtonHooks()
	{
		Game.Start("stop\n*start\nShowObject Menu1\nstop\n");
		GameObject panel = Game.FindAll("Canvas/Panel");
		Game.Click("DisableButton");
		Assert.False(panel.activeSelf);
		Game.Click("CameraModeButton");
		Assert.Equal(CameraClearFlags.Skybox, Camera.main.clearFlags);
		Game.Click("ToggleButton");
		Assert.True(panel.activeSelf);
		Game.Click("CameraModeButton");
		Assert.Equal(CameraClearFlags.Depth, Camera.main.clearFlags);
		Game.Click("DisableButton");
		Game.Click("EnableButton");
		Assert.True(panel.activeSelf);
		Game.Click("StartButton");
		Assert.True(Game.FindAll("Canvas/Menu1").activeSelf);
		// Quitting is delayed: it has not happened at 0.4 seconds and has by 0.6.
		Game.Click("QuitButton");
		Player.Wait(0.4f);
		Assert.False(Player.isQuitting);
		Player.Wait(0.2f);
		Assert.True(Player.isQuitting);
	}
}
