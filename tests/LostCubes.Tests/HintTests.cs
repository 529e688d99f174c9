using System.Linq;
using UnityEngine;
using Xunit;

public class HintTests
{
	static Game StartLevel(int hints)
	{
		Game game = new Game();
		Game.main.userInfo.tutorialId = -1;
		Game.main.userInfo.hintCount = hints;
		StoryTests.OpenLevel(game, 1);
		return game;
	}

	static int Filled()
	{
		int filled = 0;
		for (int x = 0; x < 5; x++)
			for (int y = 0; y < 5; y++)
				if (!TileManager.inst.GetTileSprite(x, y).isEmpty) filled++;
		return filled;
	}

	[Fact]
	public void HintDrawsAPathTileByTileAndASecondTapFinishesIt()
	{
		using (Game game = StartLevel(2))
		{
			Vector3 hint = game.Find("ButtonHint").collider.bounds.center - LostCubes.Host.HostSession.CameraPosition;
			game.session.Touch(hint.x, hint.y);
			game.Wait(0.4f);
			Assert.Equal(1, Game.main.userInfo.hintCount);
			Assert.Contains("text TextAmount: 01", game.session.Show());
			Assert.InRange(Filled(), 1, 4);
			game.Wait(3);
			Assert.Equal(5, Filled());
			Assert.False(Game.main.hintProcessing);

			game.session.Touch(hint.x, hint.y);
			game.Wait(0.4f);
			Assert.True(Filled() < 10);
			game.session.Touch(hint.x, hint.y);
			game.session.Frame();
			Assert.Equal(10, Filled());
			Assert.Equal(0, Game.main.userInfo.hintCount);

			game.Tap("ButtonHint");
			Assert.Equal(Main.GS_POPUP_MGS_BOOSTER, Game.main.gameState & Main.GS_POPUP_MGS_BOOSTER);
			Assert.NotNull(game.Find("ButtonPurchase1"));
			Assert.Empty(Player.errors);
		}
	}

	[Fact]
	public void ATouchWhileTheHintIndicatorFadesDoesNotLockTheBoard()
	{
		using (Game game = StartLevel(2))
		{
			Vector3 hint = game.Find("ButtonHint").collider.bounds.center - LostCubes.Host.HostSession.CameraPosition;
			game.session.Touch(hint.x, hint.y);
			for (int i = 0; i < 200 && !DrawIndicator.inst.isVisible; i++) game.session.Frame();
			for (int i = 0; i < 200 && DrawIndicator.inst.isVisible; i++) game.session.Frame();
			int row = Enumerable.Range(0, 5).First(r => TileManager.inst.GetTileSprite(2, r).isEmpty);
			StoryTests.DrawPath(game, 0, row, 1, row);
			game.Wait(1);
			Assert.False(Game.main.hintProcessing);
			StoryTests.DrawPath(game, 0, row, 1, row, 2, row, 3, row, 4, row);
			Assert.True(TileManager.inst.GetTileSprite(4, row).pathSprite != null);
			game.session.Touch(hint.x, hint.y);
			game.Wait(3);
			Assert.Empty(Player.errors);
		}
	}

	[Fact]
	public void TheSecondTutorialLevelWaitsForAHint()
	{
		using (Game game = new Game())
		{
			StoryTests.OpenLevel(game, 1);
			StoryTests.SolveRows(game);
			game.Tap("ButtonSkip");
			game.Wait(3);
			Assert.Equal(2, Game.main.userInfo.tutorialId);
			Assert.Equal(Main.GS_TUTORIAL, Game.main.gameState & Main.GS_TUTORIAL);
			StoryTests.DrawPath(game, 0, 0, 1, 0, 2, 0, 3, 0, 4, 0, 4, 1);
			Assert.Equal(0, game.Count("Path"));
			game.Tap("ButtonHint");
			game.Wait(3);
			Assert.True(game.Count("Path") > 0);
			StoryTests.DrawPath(game, 0, 1, 1, 1, 2, 1, 3, 1);
			Assert.True(TileManager.inst.GetTileSprite(3, 1).pathSprite != null);
		}
	}

	[Fact]
	public void HintShopPurchaseIsUnpaidAndTheFreeButtonHasNoVideo()
	{
		using (Game game = new Game())
		{
			game.Tap("ButtonShop");
			Assert.Equal(Main.GS_POPUP_WCS_BOOSTER | Main.GS_MENU_WELCOME, Game.main.gameState);
			Assert.Contains("text TextPrice1: $0.99", game.session.Show());
			Assert.False(game.Find("ButtonPurchase6").collider.enabled);
			game.Tap("ButtonPurchase2");
			game.Wait(1);
			Assert.Equal(3, Game.main.userInfo.hintCount);
			Assert.Equal(0u, Game.main.gameState & Main.GS_WAIT_FOR_SERVER);
			Assert.Equal(Main.GS_POPUP_WCS_BOOSTER | Main.GS_MENU_WELCOME, Game.main.gameState);
			game.Tap("ButtonClose");
			Assert.Equal(Main.GS_MENU_WELCOME, Game.main.gameState);
		}
	}

	[Fact]
	public void IdleBoardNudgesTheHintAndMovesOverParCrackIt()
	{
		using (Game game = StartLevel(3))
		{
			game.Wait(Game.main.gameConfig.hintFxTimeout + 1);
			Assert.True(GUIManager.inst.isHintPlaying);
			Transition hintFx = game.Find("ButtonHintFx").GetComponent<Transition>();
			Assert.True(hintFx.IsNodeActive("PlayFx") || hintFx.IsNodeActive("Dim"));

			for (int row = 0; row < 5; row++) StoryTests.DrawPath(game, 0, row, 1, row);
			Assert.Equal(0f, game.Find("HintCrack").GetComponent<tk2dSprite>().color.a);
			StoryTests.DrawPath(game, 0, 0, 1, 0, 2, 0);
			game.Wait(1);
			Assert.Equal(1f, game.Find("HintCrack").GetComponent<tk2dSprite>().color.a);
		}
	}

	[Fact]
	public void ReviewPromptRewardsHintsAndOpensTheStore()
	{
		using (Game game = StartLevel(3))
		{
			Game.main.userInfo.reviewReminderCounter = 1;
			StoryTests.SolveRows(game);
			game.Tap("ButtonSkip");
			Assert.Equal("Enjoy our game?", EtceteraAndroid.openAlert[0]);
			Assert.True(game.session.Alert("OK"));
			game.Wait(3);
			Assert.Equal(3 + Game.main.gameConfig.reviewHintReward, Game.main.userInfo.hintCount);
			Assert.True(Game.main.userInfo.wroteReview);
			Assert.Equal(Main.URL_REVIEW, Application.openedURLs.Last());
			Assert.Equal(1, Game.main.userInfo.gameId);
		}
	}
}
