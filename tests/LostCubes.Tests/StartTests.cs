using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void FirstStartCopiesTheDataAndShowsTheWelcomeScreen()
	{
		using (Game game = new Game())
		{
			Assert.Equal(Main.GS_MENU_WELCOME, Game.main.gameState);
			string show = game.session.Show();
			foreach (string button in new[] { "ButtonPlay", "ButtonSpeed", "ButtonOptions", "ButtonShop", "SwitchSound" })
				Assert.Contains("collider " + button + " ", show);
			Assert.DoesNotContain("ButtonFacebook", show);
			foreach (string file in new[] { "UserInfo.xml", "GameConfig.xml", "WorldHeader.xml", "WorldData/WORLD3.xml", "CubeScheme/0009.xml", "LevelScheme/0002.xml", "BoardHeader.xml", "VersionUCM.xml" })
				Assert.True(File.Exists(Path.Combine(game.user, file)), file);

			game.session.Wait(5);
			Assert.Equal("idle", GameObject.Find("TitleReflectAnim").GetComponent<tk2dAnimatedSprite>().CurrentClip.name);
			Assert.Empty(Player.errors);
		}
	}

	[Fact]
	public void SecondStartReadsTheUserCopies()
	{
		using (Game game = new Game())
		{
			string file = Path.Combine(game.user, "UserInfo.xml");
			File.WriteAllText(file, File.ReadAllText(file).Replace("<hintCount>3</hintCount>", "<hintCount>42</hintCount>"));
			game.Restart();
			Assert.Equal(42, Game.main.userInfo.hintCount);
			Assert.Equal(Main.GS_MENU_WELCOME, Game.main.gameState);
		}
	}
}
