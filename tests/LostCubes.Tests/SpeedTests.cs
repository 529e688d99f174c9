using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SpeedTests
{
	// draws every path of the loaded board along its solution, straight runs filled in
	static void Solve(Game game, int skipPath = -1)
	{
		BoardData board = BoardDataManager.boardData;
		for (int i = 0; i < board.pathCount; i++)
		{
			if (i == skipPath) continue;
			int[,] p = board.paths[i].points;
			List<int> cells = new List<int> { p[0, 0], p[0, 1] };
			for (int k = 1; k < p.GetLength(0); k++)
			{
				int x = p[k - 1, 0], y = p[k - 1, 1];
				while (x != p[k, 0] || y != p[k, 1])
				{
					x += System.Math.Sign(p[k, 0] - x);
					y += System.Math.Sign(p[k, 1] - y);
					cells.Add(x); cells.Add(y);
				}
			}
			StoryTests.DrawPath(game, cells.ToArray());
		}
	}

	[Fact]
	public void SpeedRunCountsFilledBoardsAddsBonusTimeAndSavesTheHighScore()
	{
		using (Game game = new Game())
		{
			game.Tap("ButtonSpeed");
			Assert.Contains("text TextBestSolved: 00", game.session.Show());
			game.TapAt(320, 540);
			Assert.Equal(Main.GS_SPEEDMODE, Game.main.gameState & Main.GS_SPEEDMODE);
			Assert.True(Game.main.speedModeCountdown < 30 && Game.main.speedModeCountdown > 25);
			Assert.Contains("text TextTimer: 00:2", game.session.Show());

			string firstBoard = BoardDataManager.boardData.id;
			float before = Game.main.speedModeCountdown;
			Solve(game);
			game.Wait(0.4f);
			Assert.Equal(1, Game.main.speedModeBoardsCleared);
			Assert.Contains("text BonusTimeText: +3 Sec", game.session.Show());
			Assert.True(Game.main.speedModeCountdown > before - 1f, "bonus time added");

			// paths linked with tiles left empty: the game asks to fill the world
			for (int i = 0; i < 30 && BoardDataManager.boardData.id != "0002"; i++)
			{
				game.Tap("ButtonNext");
				game.Wait(1);
			}
			Assert.Equal("0002", BoardDataManager.boardData.id);
			Solve(game, 3);
			StoryTests.DrawPath(game, 0, 3, 0, 4);
			Assert.Equal("Fill the world with path to complete the level", EtceteraAndroid.openAlert[1]);
			float paused = Game.main.speedModeCountdown;
			game.Wait(1);
			Assert.Equal(paused, Game.main.speedModeCountdown);
			Assert.True(game.session.Alert("OK"));
			game.Wait(1);
			Assert.True(Game.main.HasMenuTrace(Main.GS_MENU_WORLD));
			Assert.True(Game.main.speedModeCountdown < paused);

			game.Wait(40);
			Assert.Equal(Main.GS_POPUP_MGS_SUMMARY, Game.main.gameState & Main.GS_POPUP_MGS_SUMMARY);
			string show = game.session.Show();
			Assert.Contains("text TextSolvedCount: 01", show);
			Assert.Contains("text TextScore: 5000", show);
			Assert.Equal(5000, Game.main.userInfo.currentSpeedWorldData.speedModeHighScore);
			game.Tap("ButtonStageSelect");
			game.session.Pause(true);
			Assert.Contains("<speedModeHighScore>5000</speedModeHighScore>", File.ReadAllText(Path.Combine(game.user, "UserInfo.xml")));
			Assert.Contains("text TextBestSolved: 01", game.session.Show());
			Assert.Empty(Player.errors);
		}
	}

	[Fact]
	public void UnlimitedWorldPlaysARandomBoardOfTheChosenSize()
	{
		using (Game game = new Game())
		{
			Game.main.userInfo.UserWorldData(2).unlocked = true;
			Game.main.userInfo.tutorialId = -1;
			game.Tap("ButtonPlay");
			game.TapAt(600, 540);
			game.TapAt(600, 540);
			Assert.Equal("Neptune", Game.main.worldData.name);
			game.TapAt(320, 540);
			Assert.Equal(Main.GS_POPUP_WORLD_SIZE, Game.main.gameState & Main.GS_POPUP_WORLD_SIZE);
			game.Tap("ButtonSIZE_9");
			game.Wait(3);
			Assert.Equal(Main.GS_STORYMODE, Game.main.gameState & Main.GS_STORYMODE);
			Assert.Equal(6, TileManager.inst.tilesX);
			Assert.Equal(BOARD_TYPE.SIZE_6, Game.main.userInfo.boardType);
			Assert.InRange(BoardDataManager.boardData.pathCount, 6, 7);
			Assert.True(File.Exists(Path.Combine(game.user, "BoardData/BinaryBoard/SIZE_6.dat")));
			Solve(game);
			game.Wait(3);
			Assert.Equal(3, Game.main.sessionStars);
			Assert.Equal(1, Game.main.userInfo.UserWorldData(2).unlimitedWorldCount);

			game.Tap("ButtonStageSelect");
			Assert.Equal(Main.GS_MENU_WORLD_STORY, Game.main.gameState & 0xFFFF000F);
			Assert.Contains("text TextUnlimitedCount: 01", game.session.Show());
			game.TapAt(320, 540);
			game.Tap("ButtonSIZE_13");
			game.Wait(3);
			Assert.True(Game.main.randomSize);
			Assert.InRange(TileManager.inst.tilesX, 5, 8);
			Assert.Empty(Player.errors);
		}
	}
}
