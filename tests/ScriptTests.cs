using UnityEngine;
using Xunit;

public class ScriptTests
{
	[Fact]
	public void MainScriptSetsVariablesAndBranches()
	{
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
}
