using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StoryTests
{
	// drags along a path of tiles (column, row), a frame a tile, as a finger would
	public static void DrawPath(Game game, params int[] cells)
	{
		List<Vector2> points = new List<Vector2>();
		for (int i = 0; i < cells.Length; i += 2)
		{
			Vector3 p = TileManager.inst.GetTileSprite(cells[i], cells[i + 1]).transform.position - LostCubes.Host.HostSession.CameraPosition;
			points.Add(new Vector2(p.x, p.y));
		}
		game.session.Drag(points);
		game.Wait(0.5f);
	}

	public static void OpenLevel(Game game, int level)
	{
		game.Tap("ButtonPlay");
		game.TapAt(320, 540);
		TapLevel(game, level - 1);
		game.Wait(1);
		SkipComic(game);
	}

	// taps the level screen's button for that level (0-based), on whichever page the camera shows
	public static void TapLevel(Game game, int index)
	{
		Vector3 p = Player.Objects.Where(o => o.name == "LevelButton(Clone)").ElementAt(index).collider.bounds.center - LostCubes.Host.HostSession.CameraPosition;
		game.TapAt(p.x, p.y);
	}

	// taps through the comic's panels, if one plays
	public static int SkipComic(Game game)
	{
		int pages = 0;
		for (; ComicManager.inst.isActive && pages < 10; pages++)
			game.TapAt(320, 480);
		game.Wait(2);
		return pages;
	}

	public static void SolveRows(Game game)
	{
		for (int row = 0; row < 5; row++)
			DrawPath(game, 0, row, 1, row, 2, row, 3, row, 4, row);
		game.Wait(3);
	}

	[Fact]
	public void DrawingEveryRowInParFinishesTheTutorialLevelWithThreeStarsAndOpensTheNext()
	{
		using (Game game = new Game())
		{
			OpenLevel(game, 1);
			Assert.Equal(Main.GS_STORYMODE | Main.GS_TUTORIAL, Game.main.gameState & (Main.GS_STORYMODE | Main.GS_TUTORIAL));
			Assert.Equal(10, game.Count("Cube"));
			SolveRows(game);

			Assert.Equal(Main.GS_POPUP_MGS_SUMMARY, Game.main.gameState & Main.GS_POPUP_MGS_SUMMARY);
			Assert.Equal(3, Game.main.sessionStars);
			Assert.All(new[] { "IconStar1", "IconStar2", "IconStar3" }, s => Assert.Equal("on", game.Clip(s)));
			Assert.Equal(2, Game.main.userInfo.tutorialId);
			string saved = File.ReadAllText(Path.Combine(game.user, "UserInfo.xml"));
			Assert.Contains("<storyModeLevelData>", saved);
			Assert.True(Game.main.userInfo.UserWorldData(0).IsStoryLevelUnlocked(1));
			// three stars on another board size starts a new streak
			AchievementManager.NotifyStoryLevelCleared(3, 0, BOARD_TYPE.SIZE_6);
			Assert.Equal(AchievementManager.CONSECUTIVE_6_3_STAR_6x6 | 1, Game.main.userInfo.achievementConsecutive);

			game.Tap("ButtonSkip");
			game.Wait(3);
			Assert.Equal(1, Game.main.userInfo.gameId);
			Assert.Equal("0001", BoardDataManager.boardData.id);
			Assert.Equal(10, game.Count("Cube"));
			Assert.Empty(Player.errors);

			game.Restart();
			game.Tap("ButtonPlay");
			game.TapAt(320, 540);
			GameObject first = Player.Objects.First(o => o.name == "LevelButton(Clone)");
			Assert.Equal("LevelButtonGoldAnim", first.GetComponent<tk2dAnimatedSprite>().anim.name);
			Assert.Equal("up", Player.Objects.Where(o => o.name == "LevelButton(Clone)").ElementAt(1).GetComponent<tk2dAnimatedSprite>().CurrentClip.name);
		}
	}

	[Fact]
	public void StarsCountFilledTilesAndParAndAFastFingerFillsTheGaps()
	{
		using (Game game = new Game())
		{
			Game.main.userInfo.tutorialId = -1;
			OpenLevel(game, 1);
			// row 0 started, then row 1, then row 0 again (one move over par); rows 1 and 4 drawn by a fast finger's jump
			DrawPath(game, 0, 0, 2, 0);
			DrawPath(game, 0, 1, 4, 1);
			DrawPath(game, 0, 0, 1, 0, 2, 0, 3, 0, 4, 0);
			DrawPath(game, 0, 2, 1, 2, 2, 2, 3, 2, 4, 2);
			DrawPath(game, 4, 3, 3, 3, 2, 3, 1, 3, 0, 3);
			DrawPath(game, 0, 4, 4, 4);
			game.Wait(3);
			Assert.Equal(Main.GS_POPUP_MGS_SUMMARY, Game.main.gameState & Main.GS_POPUP_MGS_SUMMARY);
			Assert.Equal(6, Game.main.moveMade);
			Assert.Equal(2, Game.main.sessionStars);
			Assert.Equal("off", game.Clip("IconStar3"));
		}
	}

	[Fact]
	public void CrossingAPathCutsItAndBacktrackingRestoresIt()
	{
		using (Game game = new Game())
		{
			Game.main.userInfo.tutorialId = -1;
			OpenLevel(game, 1);
			DrawPath(game, 0, 0, 1, 0, 2, 0, 3, 0, 4, 0);
			TileSprite crossed = TileManager.inst.GetTileSprite(2, 0);
			ELEMENT first = crossed.element;
			// from row 1 across row 0 and back: the soft break is restored
			DrawPath(game, 0, 1, 1, 1, 2, 1, 2, 0, 2, 1);
			Assert.Equal(first, crossed.element);
			// across row 0 and released there: the cut holds
			DrawPath(game, 0, 1, 1, 1, 2, 1, 2, 0);
			Assert.NotEqual(first, crossed.element);
			Assert.True(TileManager.inst.GetTileSprite(3, 0).isEmpty);
			// a path cut back to nothing has no tail
			TilePath path = new TilePath();
			path.Add(crossed);
			path.Remove(crossed);
			Assert.Null(path.tail);
		}
	}

	[Fact]
	public void PauseContinuesOrLeavesAndResetClearsThePaths()
	{
		using (Game game = new Game())
		{
			Game.main.userInfo.tutorialId = -1;
			OpenLevel(game, 1);
			DrawPath(game, 0, 0, 1, 0, 2, 0, 3, 0, 4, 0);
			Assert.Equal(1, Game.main.moveMade);

			game.Tap("ButtonPause");
			Assert.Equal(Main.GS_POPUP_MGS_MENU, Game.main.gameState & Main.GS_POPUP_MGS_MENU);
			Assert.Contains("text TextTitle: Earth 001", game.session.Show().Replace("\n", " "));
			game.Tap("ButtonContinue");
			Assert.Equal(0u, Game.main.gameState & Main.GS_POPUP);

			game.Tap("ButtonReset");
			Assert.True(TileManager.inst.GetTileSprite(2, 0).isEmpty);
			Assert.Equal(0, Game.main.moveMade);
			Assert.Equal(0, game.Count("Path"));

			game.Tap("ButtonPause");
			game.Tap("ButtonStageSelect");
			game.Wait(2);
			Assert.Equal(Main.GS_MENU_LEVEL, Game.main.gameState & 0xFFFF0000);
			Assert.Equal(21, game.Count("LevelButton(Clone)"));
			Assert.Empty(Player.errors);
		}
	}
}
