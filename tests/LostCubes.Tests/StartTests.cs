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

	[Fact]
	public void HostAnswersACommandWithoutItsNumbersAndGoesOn()
	{
		string user = Path.Combine(Path.GetTempPath(), "lostcubes-host-" + System.Guid.NewGuid().ToString("N"));
		StringWriter output = new StringWriter();
		System.IO.TextReader stdin = System.Console.In;
		System.IO.TextWriter stdout = System.Console.Out;
		System.Console.SetIn(new StringReader("drag\ndrag 5\nshow\n"));
		System.Console.SetOut(output);
		try { LostCubes.Host.Program.Main(new[] { "--user", user }); }
		finally { System.Console.SetIn(stdin); System.Console.SetOut(stdout); Player.Reset(); Directory.Delete(user, true); }
		Assert.Contains("bad command: drag\nbad command: drag 5\ngameState", output.ToString().Replace("\r", ""));
	}

	[Fact]
	public void BrokenUserCopiesAreRebuiltFromTheBundle()
	{
		using (Game game = new Game())
		{
			foreach (string file in new[] { "BoardHeader.xml", "VersionUCM.xml" })
			{
				File.WriteAllText(Path.Combine(game.user, file), "broken");
				game.Restart();
				Assert.Equal(Main.GS_MENU_WELCOME, Game.main.gameState);
				Assert.Contains("<", File.ReadAllText(Path.Combine(game.user, file)));
			}
			BoardDataManager.LoadBoardData(BOARD_TYPE.SIZE_5, 0);
			File.WriteAllText(Path.Combine(game.user, "BoardData/SIZE_5/0001.xml"), "broken");
			BoardDataManager.LoadBoardData(BOARD_TYPE.SIZE_5, 1);
			Assert.Equal("0000", BoardDataManager.boardData.id);
		}
	}
}
