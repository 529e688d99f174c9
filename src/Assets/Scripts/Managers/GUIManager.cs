/*
 * Builds and runs the in-game HUD overlay for story and speed modes, as a singleton that survives
 * scene loads. Spawn creates the mode's prefab, parents it to the main camera and caches its
 * buttons, text meshes and effect transitions by child name. Despawn destroys the HUD and clears
 * those caches so that a later Spawn rebuilds it. Each frame the speed-mode timer text is
 * refreshed from the countdown. Input passed to ProcessInput is tested against the hint, menu,
 * reset and skip buttons in that order, and the matching game state flags are updated. Other
 * managers call the hint count, score and effect methods to keep the display in step with play.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIManager : MonoBehaviour {
	/// <summary>
	/// Set to the last instance to run Awake; other managers reach the HUD through this field.
	/// </summary>
	public static GUIManager inst;
	
	Main main;
	
	public Transform storyModeGUIPrefab;
	public Transform speedModeGUIPrefab;
	public Transform bonusTimePrefab;
	
	Transform gameGui;
	
	Button buttonMenu;
	Button buttonReset;
	Button buttonSkip;
	Button buttonHint;
	Transition buttonHintFx;
	
	Transition hintCrack;
	Transition hintCrackFx;

	/// <summary>
	/// True between PlayHintFx and StopHintFx. It stops the hint button effect from being restarted
	/// while it runs.
	/// </summary>
	public bool isHintPlaying;
	
	tk2dTextMesh textScore;
	tk2dTextMesh textHint;
	tk2dTextMesh textTimer;

	tk2dSprite iconAdd;
	
	/// <summary>
	/// DontDestroyOnLoad keeps this object and its cached fields across scene loads, so a spawned
	/// HUD stays until Despawn removes it.
	/// </summary>
	void Awake() {
		inst = this;
		DontDestroyOnLoad(gameObject);
	}
	
	// Use this for initialization
	void Start () {
		// main is only assigned here in Start, so Spawn and the other members that read main must
		// not run before this object's Start.
		main = Main.inst;
	}
	
	public void Spawn() {
		// buttonMenu acts as the spawned flag: a second call while the HUD exists does nothing,
		// and Despawn nulls it.
		if(buttonMenu == null) {
			if(main.IsGameState(Main.GS_STORYMODE)) {
				Vector3 spawnPos = storyModeGUIPrefab.position;
				
				// The prefab position is scaled by APP_SCALE and then shifted by the camera's
				// height, so the HUD appears where the camera is. For example, prefab y 2 with
				// APP_SCALE 1.5 and camera y 10 gives y 13.
				spawnPos.x *= Main.APP_SCALE;
				spawnPos.y *= Main.APP_SCALE;
				spawnPos.y += Main.inst.camera.transform.position.y;
				
				gameGui = Instantiate(storyModeGUIPrefab, spawnPos, Quaternion.identity) as Transform;
				gameGui.localScale = new Vector3(Main.APP_SCALE,Main.APP_SCALE,1f);
				// Parenting to the camera makes the HUD follow camera movement.
				gameGui.parent = Main.inst.camera.transform;
				
				// These lookups depend on the exact child names in the prefab. A missing child
				// makes FindChild return null, and reading .gameObject on it throws.
				buttonMenu = gameGui.FindChild("ButtonPause").gameObject.GetComponent<Button>();
				buttonReset = gameGui.FindChild("ButtonReset").gameObject.GetComponent<Button>();
				buttonHint = gameGui.FindChild("ButtonHint").gameObject.GetComponent<Button>();

				textScore = gameGui.FindChild("TextScore").gameObject.GetComponent<tk2dTextMesh>();
				textHint = gameGui.FindChild("TextAmount").gameObject.GetComponent<tk2dTextMesh>();
				
				iconAdd = gameGui.FindChild("SpritePlus").gameObject.GetComponent<tk2dSprite>();
				
				// Only the story-mode layout looks up the crack effects that PlayHintCrackFx and
				// ResetHintCrackFx drive.
				hintCrack = gameGui.FindChild("HintCrack").gameObject.GetComponent<Transition>();
				hintCrackFx = gameGui.FindChild("HintCrackFx").gameObject.GetComponent<Transition>();
			} else { // speed mode
				Vector3 spawnPos = speedModeGUIPrefab.position;
				
				spawnPos.x *= Main.APP_SCALE;
				spawnPos.y *= Main.APP_SCALE;
				spawnPos.y += Main.inst.camera.transform.position.y;
				
				gameGui = Instantiate(speedModeGUIPrefab, spawnPos, Quaternion.identity) as Transform;
				gameGui.localScale = new Vector3(Main.APP_SCALE,Main.APP_SCALE,1f);
				gameGui.parent = Main.inst.camera.transform;
				
				buttonMenu = gameGui.FindChild("ButtonPause").gameObject.GetComponent<Button>();
				buttonReset = gameGui.FindChild("ButtonReset").gameObject.GetComponent<Button>();
				// Only speed mode has the skip button and timer text; once textTimer is set,
				// Update starts drawing the countdown.
				buttonSkip = gameGui.FindChild("ButtonNext").gameObject.GetComponent<Button>();
				buttonHint = gameGui.FindChild("ButtonHint").gameObject.GetComponent<Button>();

				textScore = gameGui.FindChild("TextScore").gameObject.GetComponent<tk2dTextMesh>();
				textHint = gameGui.FindChild("TextAmount").gameObject.GetComponent<tk2dTextMesh>();
				textTimer = gameGui.FindChild("TextTimer").gameObject.GetComponent<tk2dTextMesh>();
				
				iconAdd = gameGui.FindChild("SpritePlus").gameObject.GetComponent<tk2dSprite>();
				
				// Shows the board count as two digits, for example 7 becomes "07"; Commit pushes
				// the new text to the mesh.
				textScore.text = main.speedModeBoardsCleared.ToString("00");

				textScore.Commit();	
			}


			// The infinity sprite starts hidden, and onUnlimitHintPurchased reveals it.
			Transform infinitySprite = gameGui.FindChild("SpriteInfinity");
			if(infinitySprite != null) {
				infinitySprite.gameObject.renderer.enabled = false;	
			}

			buttonHintFx = gameGui.FindChild("ButtonHintFx").gameObject.GetComponent<Transition>();

			// UNLIMITED_HINT is a special count value. Users with it get the infinity sprite, and
			// the plus icon is removed at once.
			if(main.userInfo.hintCount == UserInfo.UNLIMITED_HINT) {
				onUnlimitHintPurchased();
			}

			isHintPlaying = false;

			UpdateHintAmountDisplay();
		}
	}

	/// <summary>
	/// Destroys the plus icon and nulls it, so UpdateHintAmountDisplay stops toggling it. It then
	/// shows the infinity sprite, but only if a HUD is spawned.
	/// </summary>
	public void onUnlimitHintPurchased() {
		if(iconAdd != null) {
			Destroy(iconAdd.gameObject);
			iconAdd = null;
		}

		if(gameGui != null) {
			Transform infinity = gameGui.FindChild("SpriteInfinity");

			if(infinity != null) {
				infinity.gameObject.renderer.enabled = true;
			}
		}
	}

	/// <summary>
	/// Starts the button effect once; repeated calls are ignored until StopHintFx clears
	/// isHintPlaying.
	/// </summary>
	public void PlayHintFx() {
		if(!isHintPlaying) {
			buttonHintFx.ActivateNode("PlayFx");
			isHintPlaying = true;
		}
	}

	public void PlayHintCrackFx() {
		if(hintCrack != null) {
			hintCrack.ActivateNode("FadeIn");
		}

		if(hintCrackFx != null) {
			hintCrackFx.ActivateNode("PlayFx");
		}

		AudioManager.inst.PlayGUIParBreakSfx();
	}

	/// <summary>
	/// Deactivating all nodes first stops any running fade or effect before the Reset node is
	/// activated. The crack sound is stopped as well.
	/// </summary>
	public void ResetHintCrackFx() {
		if(hintCrack != null) {
			hintCrack.DeactivateAllNodes();
			hintCrack.ActivateNode("Reset");
		}
		
		if(hintCrackFx != null) {
			hintCrackFx.DeactivateAllNodes();
			hintCrackFx.ActivateNode("Reset");
		}

		AudioManager.inst.StopGUIParBreakSfx();
	}

	/// <summary>
	/// True while the crack effect's Active node is on, and false when no crack effect was found.
	/// </summary>
	public bool isPlayingHintCrackFx {
		get {
			return hintCrackFx != null && hintCrackFx.IsNodeActive("Active");
		}
	}

	/// <summary>
	/// Falls back to the origin when no HUD is spawned.
	/// </summary>
	public Vector3 GetButtonHintPosition() {
		return buttonHint != null ? buttonHint.transform.position : Vector3.zero;
	}

	/// <summary>
	/// Only acts while the effect is running: it stops the effect and its dim node, then fades the
	/// button out.
	/// </summary>
	public void StopHintFx() {
		if(buttonHintFx != null &&  isHintPlaying) {
			buttonHintFx.DeactivateNode("PlayFx");
			buttonHintFx.DeactivateNode("Dim");
			buttonHintFx.ActivateNode("FadeOut");
			isHintPlaying = false;
		}
	}

	// Update is called once per frame
	void Update () {
		// textTimer is only set by a speed-mode Spawn, so in story mode this is skipped.
		if(textTimer != null) {
			// Whole seconds are shown as mm:ss. For example, countdown 125.7 floors to 125; mins
			// is 2.08, truncated to 2, and 125 % 60 = 5, giving "02:05".
			float time = Mathf.Floor(main.speedModeCountdown);
			
			float mins = time / 60;
			
			textTimer.text = string.Format("{0:00}:{1:00}", (int)mins, (int)(time % 60));
			
			textTimer.Commit();	
		}
	}
	
	/// <summary>
	/// Destroying the root removes all of its children, and the cached references are nulled so
	/// that Spawn runs again on its next call.
	/// </summary>
	public void Despawn() {
		if(gameGui != null) {
			Destroy(gameGui.gameObject);
			
			gameGui = null;
			buttonMenu = null;
			buttonReset = null;
			buttonHint = null;
			buttonHintFx = null;
			buttonSkip = null;

			textScore = null;
			textHint = null;
			textTimer = null;
		}

		if(buttonMenu != null) {
			Destroy(buttonMenu.gameObject);
			Destroy(buttonReset.gameObject);
			Destroy(buttonHint.gameObject);

			buttonMenu = buttonReset = buttonHint = null;

			buttonHintFx = null;
	
			if(buttonSkip != null) {
				Destroy(buttonSkip.gameObject);
				buttonSkip = null;
			}
		}			
	}

	/// <summary>
	/// Spawns a "+N Sec" label at half the screen's pixel width and height, with the camera's y
	/// added. For example, second 5 shows "+5 Sec".
	/// </summary>
	public void PlaySpeedReward(int second) {
		Vector3 spawnPos = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f + main.camera.transform.position.y, bonusTimePrefab.position.z ); 
		spawnPos.z = bonusTimePrefab.position.z;

		Transform bonusTimeTransform = Instantiate(bonusTimePrefab, spawnPos, Quaternion.identity) as Transform;
		bonusTimeTransform.localScale = new Vector3(Main.APP_SCALE,Main.APP_SCALE,1f);
		
		GameObject bonusTimeTextFxObject = bonusTimeTransform.FindChild("BonusTimeText").gameObject;
		tk2dTextMesh bonusTimeText = bonusTimeTextFxObject.GetComponent<tk2dTextMesh>();
		bonusTimeText.text = "+" + second + " Sec";
		bonusTimeText.Commit();
		
		// No reference to the label is kept here; its Transition is given the spawned root as
		// owner.
		bonusTimeTextFxObject.GetComponent<Transition>().owner = bonusTimeTransform;
	}
	
	/// <summary>
	/// With a positive count, the two-digit number is shown and the plus icon hidden. Otherwise the
	/// number is hidden and the plus icon shown, if the icon still exists.
	/// </summary>
	public void UpdateHintAmountDisplay(bool playFx = false) {
		if(textHint != null) {
			if(main.userInfo.hintCount > 0) {
				textHint.gameObject.active = true;
				textHint.text = main.userInfo.hintCount.ToString("00");
				textHint.Commit();
				if(iconAdd != null) {
					iconAdd.gameObject.active = false;
				}
			} else {
				textHint.gameObject.active = false;
				if(iconAdd != null) {
					iconAdd.gameObject.active = true;
				}
			}
		}

		// With playFx, a pooled effect is spawned 1.5 collider half-heights below the hint button
		// and 0.1 lower in z. For example, a half-height of 20 moves it 30 down. This needs a
		// spawned hint button.
		if(playFx && CubeManager.inst.fxPool != null) {
			Vector3 fxPosition = GetButtonHintPosition();

			fxPosition.y -= buttonHint.collider.bounds.extents.y * 1.5f;
			fxPosition.z -= 0.1f;

			Transform fx = CubeManager.inst.fxPool.Spawn(CubeManager.inst.fxPrefab, fxPosition, Quaternion.identity);
			fx.localScale = buttonHint.transform.localScale;
			CubeFxSprite cfxs = fx.gameObject.GetComponent<CubeFxSprite>();
			cfxs.pool = CubeManager.inst.fxPool;
		}
	}
	
	/// <summary>
	/// Reports only whether a press ray hits the hint button; hold and release are ignored and no
	/// state changes.
	/// </summary>
	public bool ProcessHintInput(bool pressed, bool hold, bool released, Vector2 inputPosition ) {
		Ray ray = Main.inst.camera.camera.ScreenPointToRay(new Vector3(inputPosition.x, inputPosition.y, 0));


		if(pressed) {
			if(buttonHint.IntersectRay(ray)) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns whether any button took the input, and a button still held down (isClickHold) counts
	/// as taken.
	/// </summary>
	public bool ProcessInput (bool pressed, bool hold, bool released, Vector2 inputPosition) {
		bool handled = false;
		
		Ray ray = Main.inst.camera.camera.ScreenPointToRay(new Vector3(inputPosition.x, inputPosition.y, 0));
		
		// HUD buttons take no input while a popup or transition is up.
		if(main.IsGameState(Main.GS_POPUP) || main.IsGameState(Main.GS_TRANSITION)) {
			return handled;
		}
		
		// Tutorial step 1 blocks every HUD button, while step 2 (below) allows only the hint
		// button.
		if(main.IsGameState(Main.GS_TUTORIAL) && main.userInfo.tutorialId == 1) {
			return handled;
		}
		
		if(buttonHint.ProcessInput(pressed, hold, released, ray)) {
			// No hint is used while one is being processed or once every tile is filled.
			// Otherwise, with hints left or unlimited, the button's centre is stored in
			// startHintInput before UseHint, and the counter is redrawn.
			if(!main.hintProcessing && !TileManager.inst.isAllTilesFilled) {
				if(main.userInfo.hintCount > 0 || main.userInfo.hintCount == UserInfo.UNLIMITED_HINT) {
						main.startHintInput.x = buttonHint.collider.bounds.center.x;
						main.startHintInput.y = buttonHint.collider.bounds.center.y;
						
						main.UseHint();
						
						UpdateHintAmountDisplay();
						
						handled = true;

						buttonHint.Play("play");
				} else { // no hints, show hint shop
					// Adds the booster popup flag to the game state bitmask.
					main.gameState |= Main.GS_POPUP_MGS_BOOSTER;
				}
			}
		} else {
			handled |= buttonHint.isClickHold;
		}
		
		if(main.IsGameState(Main.GS_TUTORIAL) && main.userInfo.tutorialId == 2) {
			return handled;
		}
		
		if(buttonMenu.ProcessInput(pressed, hold, released, ray)) {
			main.gameState |= Main.GS_POPUP_MGS_MENU;
			
			handled = true;
		} else {
			handled |= buttonMenu.isClickHold;
		}
		
		if(buttonReset.ProcessInput(pressed, hold, released, ray)) {
			// Clears the keep-play bit and rebuilds the board at its current tilesX. It then
			// resets the hint crack effect, and in story mode it also notifies achievements.
			main.gameState &= ~Main.GS_KEEP_PLAY;
			main.Reset(TileManager.inst.tilesX, false);

			handled = true;

			main.OnUserResetBoard();

			ResetHintCrackFx();

			if(main.IsGameState(Main.GS_STORYMODE)) {
				AchievementManager.NotifyStoryLevelReset();
			}
		} else {
			handled |= buttonReset.isClickHold;
		}
		
		// Only speed mode has a skip button. A skip press clears keep-play and starts the scene
		// transition but leaves handled unchanged.
		if(buttonSkip != null) {
			if(buttonSkip.ProcessInput(pressed, hold, released, ray)) {
				main.gameState &= ~Main.GS_KEEP_PLAY;
				Background.inst.StartSceneTransition();
			} else {
				handled |= buttonSkip.isClickHold;			
			}
		}
		
		return handled;
	}

	/// <summary>
	/// Returns the hint button to its up state unless the button is disabled.
	/// </summary>
	public void NotifyHintProcessingEnded() {
		if(buttonHint != null && !buttonHint.disabled) {
			buttonHint.Play("up");
		}
	}

	/// <summary>
	/// In keep-play state, while no popup is being spawned, the skip button is enabled only once
	/// every tile is filled.
	/// </summary>
	public void OnTilesFillStateChanged() {
		bool allTilesFilled = TileManager.inst.isAllTilesFilled;

		if(main.IsGameState(Main.GS_KEEP_PLAY) && !PopupManager.inst.isSpawningPopup && buttonSkip != null) {
			buttonSkip.disabled = !allTilesFilled;
		}
	}
	
	/// <summary>
	/// In story mode a non-negative moveMade is shown as ":NN", and -1 plays the crack effect;
	/// other negative values do nothing. Speed mode ignores moveMade and shows the number of boards
	/// cleared.
	/// </summary>
	public void NotifyMoveMade(int moveMade) {
		if(textScore != null) {
			if(main.IsGameState(Main.GS_STORYMODE)) {
				if(moveMade >= 0) {
					textScore.text = ":" + moveMade.ToString("00");
					textScore.Commit();
				} else if (moveMade == -1) { // useHint
					PlayHintCrackFx();
				}
			} else { // if speedmode
				textScore.text = main.speedModeBoardsCleared.ToString("00");
				textScore.Commit();
			}
		}
	}
	
	/// <summary>
	/// Logs an analytics event named eventPrefix + "ButtonPressed" with device, button, mode,
	/// board, level and world parameters.
	/// </summary>
	public void FlurryReportButtonPressed(string eventPrefix, string buttonId) {
		LevelData levelData = main.worldData.levelData[Main.inst.userInfo.gameId];

		Dictionary<string, string> p = new Dictionary<string, string>();

		p["UserId"] = SystemInfo.deviceUniqueIdentifier;
		p["ButtonId"] = buttonId;
		p["GameMode"] = main.IsGameState(Main.GS_STORYMODE) ? "Story" : "Speed";
		p["BoardId"] = levelData.boardId.ToString("0000");
		// Combines a one-based two-digit world with a three-digit game id. For example, worldId 1
		// and gameId 12 give "02012".
		p["Level"] = (main.worldData.worldId + 1).ToString("00") + Main.inst.userInfo.gameId.ToString("000");
		p["World"] = main.worldData.id.ToString();

		FlurryAndroid.logEvent(eventPrefix + "ButtonPressed", p, false);
	}
}
