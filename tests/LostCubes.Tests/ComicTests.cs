using System.Linq;
using UnityEngine;
using Xunit;

public class ComicTests
{
	[Fact]
	public void AWorldsFirstLevelPlaysItsOpeningComicPanelByPanelThenTheBoardOnce()
	{
		using (Game game = new Game())
		{
			game.Tap("ButtonPlay");
			game.TapAt(320, 540);
			game.TapAt(130, 775);
			Assert.Equal(Main.GS_COMIC, Game.main.gameState & Main.GS_COMIC);
			Assert.Contains("text Text: The cubes of Earth lost their way...", game.session.Show());
			game.TapAt(320, 480);
			Assert.Contains("text Text: ...link each cube with its twin!", game.session.Show());
			game.TapAt(320, 480);
			game.Wait(2);
			Assert.Equal(0u, Game.main.gameState & Main.GS_COMIC);
			Assert.Equal(Main.GS_STORYMODE, Game.main.gameState & Main.GS_STORYMODE);
			Assert.Equal(10, game.Count("Cube"));
			Assert.Equal(5, Game.main.parScore);

			game.Tap("ButtonReset");
			Assert.Equal(5, Game.main.parScore);
			StoryTests.SolveRows(game);
			Assert.Equal(3, Game.main.sessionStars);
		}
	}

	// clears Earth's last level with all the others starred, up to its summary
	static void ClearEarth(Game game)
	{
		Game.main.userInfo.tutorialId = -1;
		UserWorldData earth = Game.main.userInfo.UserWorldData(0);
		for (int level = 0; level < 20; level++)
		{
			earth.SetStoryLevelUnlocked(level, true);
			earth.SetStoryLevelStars(level, 3);
		}
		earth.SetStoryLevelUnlocked(20, true);
		game.Tap("ButtonPlay");
		game.TapAt(320, 540);
		Vector3 secondPage = Player.Objects.Last(o => o.name == "PageButton(Clone)").collider.bounds.center;
		game.TapAt(secondPage.x, secondPage.y);
		StoryTests.TapLevel(game, 20);
		game.Wait(3);
		Assert.Equal(20, Game.main.userInfo.gameId);
		StoryTests.SolveRows(game);
		StoryTests.DrawPath(game, 0, 3, 1, 3, 2, 3, 3, 3, 4, 3, 4, 4, 3, 4, 2, 4, 1, 4, 0, 4);
		game.Wait(3);
		Assert.Equal(Main.GS_POPUP_MGS_SUMMARY, Game.main.gameState & Main.GS_POPUP_MGS_SUMMARY);
		Assert.True(Game.main.playEndingComic);
	}

	[Fact]
	public void ClearingAWorldsLastLevelPlaysItsEndingThenMovesToTheNextWorld()
	{
		using (Game game = new Game())
		{
			ClearEarth(game);
			game.Tap("ButtonSkip");
			Assert.Equal(Main.GS_COMIC, Game.main.gameState & Main.GS_COMIC);
			Assert.Contains("text Text: Earth is whole again. On to Mars!", game.session.Show());
			game.TapAt(320, 480);
			game.Wait(3);
			Assert.Equal(0u, Game.main.gameState & Main.GS_COMIC);
			Assert.Equal(Main.GS_MENU_WORLD_STORY, Game.main.gameState & 0xFFFF000F);
			Assert.Contains("text TextTitle: Mars", game.session.Show());
			Assert.Empty(Player.errors);
		}
	}

	[Fact]
	public void AnEndingLeftByStageSelectDoesNotPlayAtTheNextSkip()
	{
		using (Game game = new Game())
		{
			ClearEarth(game);
			game.Tap("ButtonStageSelect");
			StoryTests.TapLevel(game, 19);
			game.Wait(3);
			Assert.Equal(19, Game.main.userInfo.gameId);
			game.Tap("ButtonPause");
			game.Tap("ButtonSkip");
			game.Wait(2);
			Assert.Equal(0u, Game.main.gameState & Main.GS_COMIC);
			Assert.Equal(20, Game.main.userInfo.gameId);
			Assert.Equal(Main.GS_STORYMODE, Game.main.gameState & Main.GS_STORYMODE);
		}
	}
}
