/*
 * Runs the game's top-level loop as one Unity component: it starts every manager in order, holds
 * the whole UI and game mode in one bit-flag word (gameState), and turns touch or mouse input into
 * drawn paths between matching cube pairs. Each frame, Update routes input to popups, the GUI, the
 * replaying hint or path drawing. Drawing works on a shared set of fields (activePath, activeTile,
 * lastActiveTile, failedTile) that ValidateDraw and the link finders read and move forward. When a
 * release commits a path and all pairs are complete, story mode scores stars and opens the
 * summary, and speed mode counts the board and starts a scene transition. GotoNextScene then loads
 * the next board. Menu navigation stores the last menu in a shifted "trace" so GotoMenu can
 * restore it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Main : MonoBehaviour
{
	/// <summary>
	/// Singleton reference read by other components. Awake sets it, and OnApplicationPause sets it
	/// again.
	/// </summary>
	public static Main					inst;
	public static bool					debugGenerateAllData		= false;
	/// <summary>
	/// Reference resolution used to derive APP_SCALE; BASED_WIDTH picks which axis is matched.
	/// </summary>
	public static float					BASE_WIDTH					= 640;
	public static float 				BASE_HEIGHT					= 960;
	public static bool					BASED_WIDTH					= true;
	public static string 				URL_EULA					= "http://www.studio.example/eula";
	public static string 				URL_PRIVACY					= "http://www.studio.example/Privacy";
	public static string 				URL_FACEBOOK				= "http://www.facebook.com/LostCube";
	public static string 				URL_APPSTORE				= "https://play.google.com/store/apps/developer?id=Example+Studio";
	public static string 				URL_REVIEW					= "https://play.google.com/store/apps/details?id=example.unity.lostcubes";
	public static string 				URL_FANPAGE					= "https://www.facebook.com/ExampleStudio";

	#region | State Var |
	public tk2dCamera 					camera;
	public UserInfo						userInfo;
	public GameConfig					gameConfig;
	public WorldData					worldData;

	/// <summary>
	/// Game-state bit flags. Composite states OR several bits, and IsGameState tests that every bit
	/// of its argument is set. So a broad flag such as GS_MENU or GS_GAMESCREEN also matches each
	/// of its sub-states, and flags that share bits match each other.
	/// </summary>
	public static uint 					GS_WAIT_FOR_SERVER			= (1u << 3);
	public static uint 					GS_TUTORIAL					= 1u << 25;
	public static uint 					GS_COMIC					= 1u << 26;
	public static uint 					GS_MENU						= 1u << 28;
	public static uint 					GS_MENU_WELCOME				= (1u << 28) | (1u << 20);
	public static uint 					GS_MENU_WORLD				= (1u << 28) | (1u << 21);
	public static uint 					GS_MENU_WORLD_STORY			= (1u << 28) | (1u << 21) | (1u << 0);
	public static uint 					GS_MENU_WORLD_SPEED			= (1u << 28) | (1u << 21) | (1u << 1);
	public static uint 					GS_MENU_LEVEL				= (1u << 28) | (1u << 24);
	/// <summary>
	/// Mask of the menu "trace" bits: the bits a menu flag lands on after shifting right by 16.
	/// GS_MENU_WELCOME &gt;&gt; 16 = 0x1010, GS_MENU_WORLD &gt;&gt; 16 = 0x1020 and GS_MENU_LEVEL
	/// &gt;&gt; 16 = 0x1100, and their union is 0x1130.
	/// </summary>
	public static uint 					GS_MENU_TRACE_MASK			= 0x1130u;
	public static uint 					GS_GAMESCREEN				= 1u << 29;
	public static uint 					GS_STORYMODE				= (1u << 29) | (1u << 0);
	public static uint 					GS_SPEEDMODE				= (1u << 29) | (1u << 1);
	/// <summary>
	/// While set, a board with every pair connected is not treated as complete until every tile is
	/// filled. It is cleared once the board is filled.
	/// </summary>
	public static uint 					GS_KEEP_PLAY				= (0x1u << 2);
	public static uint 					GS_POPUP					= (0x1u << 30);
	public static uint 					GS_POPUP_WORLD_BUY			= (0x1u << 30) | (0x1u << 13);
	public static uint 					GS_POPUP_WORLD_SIZE			= (0x1u << 30) | (0x1u << 9);
	public static uint 					GS_POPUP_WCS_RESET			= (0x1u << 30) | (0x1u << 16);
	public static uint 					GS_POPUP_WCS_BOOSTER		= (0x1u << 30) | (0x1u << 17);
	public static uint 					GS_POPUP_WCS_EULA			= (0x1u << 30) | (0x1u << 18);
	public static uint 					GS_POPUP_WCS_PRIVACY		= (0x1u << 30) | (0x1u << 19);
	public static uint 					GS_POPUP_WCS_CREDIT			= (0x1u << 30) | (0x1u << 16) | (0x1u << 14) | (0x1u << 12);
	public static uint 					GS_POPUP_WCS_OPTIONS		= (0x1u << 30) | (0x1u << 25);
	public static uint 					GS_POPUP_WCS_MASK			= (0x1u << 30) | (0x1u << 25) | (0xFu << 16);
	public static uint 					GS_POPUP_MGS_SUMMARY		= (0x1u << 30) | (0x1u << 20);
	public static uint 					GS_POPUP_MGS_MESSAGE		= (0x1u << 30) | (0x1u << 21);
	public static uint 					GS_POPUP_MGS_MENU			= (0x1u << 30) | (0x1u << 22);
	public static uint 					GS_POPUP_MGS_BOOSTER		= (0x1u << 30) | (0x1u << 23);
	public static uint 					GS_POPUP_MGS_REVIEW			= (0x1u << 30) | (0x1u << 15);
	public static uint 					GS_POPUP_MGS_MASK			= (0x1u << 30) | (0xFu << 20) | (0x1u << 15);
	public static uint 					GS_POPUP_MGS_STOPTIME		= (0x1u << 30) | (0x1u << 13) | (0x1u << 11);
	public static uint 					GS_POPUP_END_SERVER			= (0x1u << 30) | (0x1u << 14);
	public static uint 					GS_NEXTSCENE				= (1u << 31);
	public static uint 					GS_TRANSITION				= (1u << 27);

	/// <summary>
	/// Mode bits ORed onto a restored world-menu state by GotoMenu, giving GS_MENU_WORLD_STORY or
	/// GS_MENU_WORLD_SPEED.
	/// </summary>
	public static uint 					GS_STORY_MASK				= (0x1u << 0);
	public static uint 					GS_SPEED_MASK				= (0x1u << 1);

	public static float 				APP_SCALE;
	public static bool					IsOnCredit					= false;
	#endregion

	/// <summary>
	/// The current state as a set of the GS_ flags above. Code elsewhere sets and clears popup bits
	/// on it directly.
	/// </summary>
	public uint 						gameState;

	#region | Path Drawing |
	/// <summary>
	/// Player-drawn paths, one per element. A path's id is its index when it was created.
	/// </summary>
	private List<TilePath>				pathList					= new List<TilePath>();
	/// <summary>
	/// Solution paths built from the board data by SetupElementAsync. The hint replay and auto-snap
	/// use them.
	/// </summary>
	private List<TilePath>				hintList					= new List<TilePath>();
	/// <summary>
	/// The path being drawn now. A non-null value means a finger drag is in progress (see
	/// isPathDrawing).
	/// </summary>
	private TilePath 					activePath					= null;
	/// <summary>
	/// Tile at the current end of the drag, from which adjacency and direct links are measured.
	/// </summary>
	private TileSprite 					activeTile					= null;
	/// <summary>
	/// Tile before activeTile, used by ValidateDraw to retry a link from one step back when the
	/// path is already completed.
	/// </summary>
	private TileSprite 					lastActiveTile				= null;
	/// <summary>
	/// Target tile that a link search last failed to reach, so repeated moves over it do not search
	/// again.
	/// </summary>
	private TileSprite 					failedTile					= null;
	/// <summary>
	/// Element of the last committed path. A move is counted only when the committed element
	/// differs, so redrawing the same colour twice in a row counts once.
	/// </summary>
	private ELEMENT 					lastActiveElement			= ELEMENT.VOID;
	/// <summary>
	/// Number of pairs on the board. It is the star threshold for moves and the count of paths
	/// needed for completion.
	/// </summary>
	public	int 						parScore					= 0;
	public	int 						moveMade					= 0;
	public	int 						sessionStars				= 0;
	public	float						sessionTime					= 0;
	#endregion

	#region | Hint Path |
	/// <summary>
	/// True while the hint animation is replaying a solution path through the same input pipeline
	/// as a finger.
	/// </summary>
	public 	bool 						hintProcessing				= false;
	private bool						hintStarted					= false;
	public Vector2 						startHintInput				= Vector2.zero;
	private Vector2 					targetHintInput				= Vector2.zero;
	private Vector2 					crrntHintInput				= Vector2.zero;
	private TilePath 					activeHintPath				= null;
	/// <summary>
	/// Hint timings in seconds. Their inverses become hintTimeScale: story uses 1/0.125 = 8 for the
	/// first leg and 1/0.1 = 10 per tile, and fast uses 1/0.0005 = 2000 per tile, which equals
	/// HINT_TIMESCALE_IMMEDIATE.
	/// </summary>
	private float						HINT_START_TIME_FAST		= 0.0001f;
	private float						HINT_STEP_TIME_FAST			= 0.0005f;
	private float 						HINT_START_TIME_STORY		= 0.125f;
	private float 						HINT_STEP_TIME_STORY		= 0.1f;
	/// <summary>
	/// Rate at which t advances from 0 to 1 per hint leg. Zero means no leg is running.
	/// </summary>
	private float						hintTimeScale				= 0;
	private float						HINT_TIMESCALE_IMMEDIATE	= 2000;
	/// <summary>
	/// Interpolation factor of the current hint leg, between startHintInput and targetHintInput.
	/// </summary>
	private float						t							= 0;
	/// <summary>
	/// Index into activeHintPath.tiles of the tile the hint is heading for.
	/// </summary>
	private int							nextHintId					= 0;
	#endregion

	#region | Speed Mode |
	public bool							speedModeReward				= false;
	/// <summary>
	/// Length of a speed-mode round in seconds. Increase and Decrease step it through the
	/// SPEED_MODE_ values.
	/// </summary>
	public float						speedModeDuration			= SPEED_MODE_30;
	public float						speedModeCountdown			= 0;
	public int							speedModeBoardsCleared		= 0;
	/// <summary>
	/// Level indices, as strings, still to be drawn at random in speed mode. Each pick is removed,
	/// so no level repeats until the list is rebuilt.
	/// </summary>
	public List<string>					speedModeGameList			= new List<string>();
	#endregion

	/// <summary>
	/// False until TileManager has been asked to generate the current board, which keeps generation
	/// to once per mode start.
	/// </summary>
	public bool							boardReady					= false;
	public int 							levelSchemeId				= 0;
	public int 							cubeSchemeId				= 0;

	/// <summary>
	/// Target listener volume (0 or 1) and the progress of the current fade towards it.
	/// </summary>
	float 								appVolume;
	float 								volumeTime;

	/// <summary>
	/// Set on completing a story level that leaves all but one... specifically, the last uncleared
	/// level of a world. GotoNextScene checks it and plays the ending comic instead of the next
	/// level.
	/// </summary>
	public bool							playEndingComic				= false;
	public bool							specialMoveWorldRight		= false;

	#region | Sound |
	public AudioSource					bgmAudioSource;
	public AudioSource[]				guiAudioSource;
	#endregion

	#region | Score |
	public static float					SPEED_MODE_5				= 5;
	public static float					SPEED_MODE_30				= 30;
	public static float					SPEED_MODE_60				= 60;
	public static float					SPEED_MODE_120				= 120;
	public static float					SPEED_MODE_240				= 240;
	public static int					SPEED_MODE_COUNT			= 5;
	public static float					SPEED_REWARD_3				= 3;
	public static float					SPEED_REWARD_6				= 6;
	public static float					SPEED_REWARD_9				= 9;
	public static float					SPEED_REWARD_12				= 12;
	#endregion

	#region | Tutorial |
	public Transform[]					TutorialHilight1;
	public Transform					TutorialHilight2;
	#endregion

	#region Parameters
	/// <summary>
	/// Seconds left before the idle hint effect plays. Any handled input resets it through
	/// StopHintFx.
	/// </summary>
	private float 						inputTimeout;
	/// <summary>
	/// False while SetupElementAsync is still placing nodes. Until it turns true, GUI input is not
	/// passed on.
	/// </summary>
	private bool						_setupReady					= false;
	public bool							randomSize					= false;
	public int							selectedSize				= 0;
	#endregion

	void Awake()
	{
		// Disabling the camera here hides the scene until Start has loaded all data. Start enables
		// it again.
		inst									= this;
		tk2dCamera.inst.enabled 				= false;
		// Scale relative to the reference resolution. For example, a 1080-pixel-wide screen with
		// BASED_WIDTH gives 1080 / 640 = 1.6875.
		APP_SCALE 			= Main.BASED_WIDTH == true ? Screen.width / BASE_WIDTH : Screen.height / BASE_HEIGHT;
		
		gameObject.AddComponent("AudioListener");
		Input.multiTouchEnabled					= false;
		
		// Adds the service components only when no instance exists, so keeping one across scenes
		// does not make duplicates.
		if (VersionControl.inst == null) 		gameObject.AddComponent<VersionControl>();
		if (NotificationManager.inst == null) 	gameObject.AddComponent<NotificationManager>();
		if (PPLGameCenterManager.inst == null)	gameObject.AddComponent<PPLGameCenterManager>();
	}

	/// <summary>
	/// Runs as a coroutine so it can wait for the loader bar. The Init calls run in dependency
	/// order: user info before sound, config before the schemes and board data.
	/// </summary>
	IEnumerator Start()
	{
		WorldDataManager.Init();
		
		Utils.LogWarning("Main:Start() : Start");
		Utils.LogWarning("Main:Start() : UserInfoManager.Init() Start");
		userInfo = UserInfoManager.Init();
		Utils.LogWarning("Main:Start() : UserInfoManager.Init() Done");
		// Sets the volume directly rather than through UpdateAppVolume, so the first frame starts
		// at the saved level without a fade.
		AudioListener.volume = appVolume = userInfo.soundEnabled ? 1 : 0;
		Utils.LogWarning("Main:Start() : GameConfigManager.Init() Start");
		gameConfig = GameConfigManager.Init();
		Utils.LogWarning("Main:Start() : GameConfigManager.Init() Done");
		Utils.LogWarning("Main:Start() : Device.Init() Start");
		Device.Init ();
		Utils.LogWarning("Main:Start() : Device.Init() Done");
		Utils.LogWarning("Main:Start() : Element.Init() Start");
		Element.Init();
		Utils.LogWarning("Main:Start() : Element.Init() Done");
		Utils.LogWarning("Main:Start() : CubeSchemeManager.Init() Start");
		CubeSchemeManager.Init();
		Utils.LogWarning("Main:Start() : CubeSchemeManager.Init() Done");
		Utils.LogWarning("Main:Start() : LevelSchemeManager.Init() Start");
		LevelSchemeManager.Init();
		Utils.LogWarning("Main:Start() : LevelSchemeManager.Init() Done");
		Utils.LogWarning("Main:Start() : BoardDataManager.Init() Start");
		BoardDataManager.Init();
		Utils.LogWarning("Main:Start() : BoardDataManager.Init() Done");
		AdsManager.Init ();
		Utils.LogWarning("Main:Start() : SocialManager.Init() Start");
		SocialManager.Init();
		Utils.LogWarning("Main:Start() : SocialManager.Init() Done");
		Utils.LogWarning("Main:Start() : PPLGameCenterManager.Init() Start");
		PPLGameCenterManager.inst.Init();
		Utils.LogWarning("Main:Start() : PPLGameCenterManager.Init() Done");
		Utils.LogWarning("Main:Start() : NotificationManager.Init() Start");
		NotificationManager.Init("LostCubesForAndroid");
		Utils.LogWarning("Main:Start() : NotificationManager.Init() Done");
		
		// If newer data was fetched, the managers that read it are initialised again, and the
		// reminder and interstitial counters are reloaded from the new config.
		if (VersionControl.inst.UpdateDataFromWeb())
		{
				Utils.LogWarning("Main:Start() : GameConfigManager.Init() Start");
			gameConfig = GameConfigManager.Init();
				Utils.LogWarning("Main:Start() : GameConfigManager.Init() Done");
			LevelSchemeManager.Init();
			BoardDataManager.Init();
			WorldDataManager.Init();
			
			userInfo.reviewReminderCounter = gameConfig.reviewReminder;
			userInfo.conclusionInterstitialCounter = gameConfig.conclusionInterstitial;
		}

		Utils.LogWarning("Main:Start() : VersionControl.inst.VerifyLocalUpdate(); Start");
		VersionControl.inst.VerifyLocalUpdate();
		Utils.LogWarning("Main:Start() : VersionControl.inst.VerifyLocalUpdate(); Done");
		
		Utils.LogWarning("Main:Start() : VersionControl.inst.VerifyLocalUpdate(); Start");
		EtceteraAndroid.initTTS();

		string uid = SystemInfo.deviceUniqueIdentifier;
		Utils.LogWarning("UID : " + uid);
	
		worldData = WorldDataManager.WorldData(userInfo.worldIdInt);
		// Seeds Unity's random generator from the version data, so the speed-mode level picks and
		// the random waits follow that seed.
		UnityEngine.Random.seed = VersionControl.inst.seed;
		
		if (Loader.inst != null)
		{
			// Polls every 0.1 s until the loader bar is full, then waits 0.125 s more before
			// showing the menu.
			while (Loader.inst.barProgress < 1)
				yield return new WaitForSeconds(0.1f);
			yield return new WaitForSeconds(0.125f);
		}
		
		// Collects garbage and unloads assets left from loading, before the menu is spawned.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		Resources.UnloadUnusedAssets();
		
		// Entering the welcome menu. Update sees GS_MENU and spawns the main menu on the next
		// frame.
		gameState = GS_MENU_WELCOME;
		
		tk2dCamera.inst.enabled = true;
		
			Utils.LogWarning("Main:Start() :AdsManager.RequestAndDisplayInterstitial(AdsManager.INTERSTITIAL_WELCOME)");
		AdsManager.RequestAndDisplayInterstitial(0u);
		
		AudioManager.inst.PlayBGM(LevelSchemeManager.GetBGM(0));
	}

	#region | Sound |
	/// <summary>
	/// Only sets the target. Resetting volumeTime restarts the fade that Update drives while the
	/// volume differs from appVolume.
	/// </summary>
	public void SwitchSound(bool enabled)
	{
		userInfo.soundEnabled = enabled;
		appVolume = enabled ? 1 : 0;
		volumeTime = 0;
	}
	
	public bool isPathDrawing { get { return activePath != null; } }
	
	/// <summary>
	/// Fades fast: volumeTime grows 15 per second, so the fade ends after about 1/15 s. The lerp
	/// weight is volumeTime squared. For example, at 60 fps the first frame gives volumeTime 0.25
	/// and moves 6.25% of the way.
	/// </summary>
	void UpdateAppVolume()
	{
		volumeTime += Time.deltaTime * 15;
		if (volumeTime < 1) {
			AudioListener.volume = Mathf.Lerp(AudioListener.volume, appVolume, volumeTime * volumeTime);
		} else {
			AudioListener.volume = appVolume;
		}
	}
	#endregion

	/// <summary>
	/// Generates the board only on the game screen when no comic is showing and it is not yet
	/// ready. StartSpeedMode and DoStartStoryMode call it, and Update makes the same check once
	/// BoardManager is ready.
	/// </summary>
	void GenerateBoard()
	{
		if (IsGameState(GS_GAMESCREEN) && !ComicManager.inst.isActive && !IsGameState(GS_COMIC) && !boardReady)
		{
			TileManager.inst.GenerateBoard(LevelSchemeManager.GetBoardId(levelSchemeId), false);
			boardReady = true;
		}
	}

	void Update ()
	{
		// Handles the back key before anything else, every frame and in every state.
		CheckExitAndroidAppCondition();
	
		if (!userInfo.adRemoved) AdsManager.Update();
		
		if (AudioListener.volume != appVolume) UpdateAppVolume();

		float deltaTime = Time.deltaTime;

		// The branches are exclusive and follow flag priority: menu, then a pending scene change,
		// transition, comic, and then game play.
		if (IsGameState(GS_MENU)) 
		{
			if (MainMenu.inst == null) 
			{
				Background.inst.SpawnMainMenu();
				
				Utils.LogWarning("Main.Update State:GS_MENU");
			}
		} 
		else if (IsGameState(GS_NEXTSCENE)) 
		{
			GotoNextScene();
			// GS_NEXTSCENE is a one-shot request: it is cleared right after GotoNextScene runs.
			gameState &= ~GS_NEXTSCENE;
		} 
		else if (IsGameState(GS_TRANSITION)) 
		{
		} 
		else if (IsGameState(GS_COMIC)) 
		{
			Utils.LogWarning("Main.Update State:GS_COMIC");
		}
		else if (IsGameState(GS_GAMESCREEN) && !ComicManager.inst.isActive && BoardManager.inst.isReady)
		{
			//	Is game screen visible
			//	Start to generate board
			
			if (!BoardManager.inst.isActive) BoardManager.inst.isActive = true;
			
			if (!boardReady) 
			{
				TileManager.inst.GenerateBoard(LevelSchemeManager.GetBoardId(levelSchemeId), false);
				boardReady 			= true;
			} 
			else if (IsGameState(GS_POPUP)) 
			{
				// While a popup is open, input goes only to the popup (ProcessInput returns false
				// in that case) and the idle hint effect is paused.
				ProcessInput();
				PauseHintFx();
			} 
			else 
			{
				//	Handle seconds
				sessionTime += deltaTime;
				
				//	Handle auto hint fx
				inputTimeout -= deltaTime;
				if (inputTimeout <= 0) GUIManager.inst.PlayHintFx();
				
				//	Handle speed mode timer
				if (IsGameState(GS_SPEEDMODE)) 
				{
					// When the countdown runs out, a drag in progress is committed by a simulated
					// release at the indicator, and the summary popup is opened.
					speedModeCountdown						-= deltaTime;
					if (speedModeCountdown <= 0) 
					{
						speedModeCountdown = 0;
						if (activePath != null) 
						{
							ProcessInput(false, false, true, DrawIndicator.inst.position);
							hintProcessing 						= false;
						}
						
						gameState |= GS_POPUP_MGS_SUMMARY;
					}
				}
				
				if (!hintProcessing)
				{
					// With no hint running, the frame's input is handled normally.
					ProcessInput();
				} 
				else if (ProcessInput())
				{
					// ProcessInput returned true while a hint was running, meaning the player
					// asked to speed it up (hintTimeScale is now IMMEDIATE). This loop then
					// replays every remaining hint tile in this one frame, until the last tile
					// sets hintTimeScale to 0.
					while (hintTimeScale > 0)
					{
						crrntHintInput						= targetHintInput;
						if (++nextHintId >= activeHintPath.tiles.Count)
						{
							// If the hint never stepped onto its final tile, a press there is
							// simulated first, then a release commits the path.
							if (activeTile != activeHintPath.tiles[nextHintId - 1])
							{
								ProcessInput(true, false, false, crrntHintInput);
							}
							
							ProcessInput(false, false, true, crrntHintInput);
							hintStarted							= false;
							hintTimeScale						= 0;
							
							//	Hint processing ended
							GUIManager.inst.NotifyHintProcessingEnded();
						}
						else
						{
							TileSprite aNode 					= activeHintPath.tiles[nextHintId];
							startHintInput						= targetHintInput;
							// Hint targets are tile positions offset by the camera, and are fed to
							// ProcessInput as input positions.
							targetHintInput.x 					= aNode.transform.position.x + camera.transform.position.x;
							targetHintInput.y 					= aNode.transform.position.y - camera.transform.position.y;
							ProcessInput(true, false, false, crrntHintInput);
							hintStarted							= true;
							
						}
					}
				}
				else if (hintTimeScale > 0)
				{
					// Normal hint replay: each frame the simulated finger moves by linear
					// interpolation towards the next tile, and drags are sent while hintStarted is
					// true.
					t 											+= deltaTime * hintTimeScale;
					if (t < 1) 
					{
						crrntHintInput.x 						= Mathf.Lerp(startHintInput.x, targetHintInput.x, t);
						crrntHintInput.y 						= Mathf.Lerp(startHintInput.y, targetHintInput.y, t);
						ProcessInput(hintStarted, false, false, crrntHintInput);
					} 
					else 
					{
						// The leg is finished. The finger snaps to the target and the next tile
						// becomes the target. For example, in story mode hintTimeScale becomes 10,
						// so each further tile takes 0.1 s.
						crrntHintInput							= targetHintInput;
						if (++nextHintId >= activeHintPath.tiles.Count) 
						{
							if (activeTile != activeHintPath.tiles[nextHintId - 1]) 
							{
								ProcessInput(true, false, false, crrntHintInput);
							}
							ProcessInput(false, false, true, crrntHintInput);
							hintStarted							= false;
							hintTimeScale						= 0;
							
							//	Hint processing ended
							GUIManager.inst.NotifyHintProcessingEnded();
						} 
						else 
						{
							TileSprite aNode					= activeHintPath.tiles[nextHintId];
							startHintInput						= targetHintInput;
							targetHintInput.x 					= aNode.transform.position.x + camera.transform.position.x;
							targetHintInput.y 					= aNode.transform.position.y - camera.transform.position.y;
							ProcessInput(true, false, false, crrntHintInput);
							hintStarted							= true;
							
							hintTimeScale 						= 1 / (IsGameState(GS_STORYMODE) ? HINT_STEP_TIME_STORY : HINT_STEP_TIME_FAST);
						}
						t										= 0;
					}
				}
				else if (DrawIndicator.inst.alpha == 0)
				{
					// The hint has committed its path (hintTimeScale is 0). Processing ends only
					// after the draw indicator has fully faded out.
					hintProcessing								= false;

					//	Hint processing ended
					GUIManager.inst.NotifyHintProcessingEnded();					
				}
			}
		}
	}
	
	/// <summary>
	/// True after the player has asked a running hint to finish at once. It is also true for every
	/// fast-mode step, since 1 / 0.0005 equals the same value.
	/// </summary>
	public bool isHintAccellerating 				{ get { return hintTimeScale == HINT_TIMESCALE_IMMEDIATE; } }

	/// <summary>
	/// Reads raw input and hands each touch (or the editor mouse) to the four-argument overload. It
	/// returns true on the first touch that overload accepts, and that touch also resets the idle
	/// hint timer.
	/// </summary>
	private bool ProcessInput()
	{
		//	Wait for server, No input;
		if (IsGameState(GS_WAIT_FOR_SERVER) || PopupManager.inst.isSpawningPopup)
		{
			// No input is read while a server request or a popup spawn is pending.
			return false;
		}
		
		
		///	For mobile devices
		if (!Application.isEditor)
		{
			// On devices, touch phases are mapped to pressed, hold and released. Stationary counts
			// as hold, so a resting finger keeps the drag alive.
			for (int i = 0; i < Input.touches.Length; ++i)
			{
				Touch aTouch 								= Input.touches[i];
				if (ProcessInput(aTouch.phase == TouchPhase.Began, 
								 aTouch.phase == TouchPhase.Moved || aTouch.phase == TouchPhase.Stationary,
								 aTouch.phase == TouchPhase.Ended,
								 aTouch.position))
				{
					StopHintFx();
					return true;
				}
			}

			return false;
		}
		///	For editor only
		else if (ProcessInput(Input.GetMouseButtonDown(0), Input.GetMouseButton(0), Input.GetMouseButtonUp(0), Input.mousePosition))
		{
			StopHintFx();
			return true;
		}

		return false;
	}
	
	//	This function is called upon exit to menu or paused in game
	void OnApplicationPause(bool pause) 
	{	
		// Commits any path the player was dragging by simulating a release, then saves user data,
		// whenever the app is paused or resumed. A drag from a running hint is left alone.
		inst 													= this;

		if (!hintProcessing && activePath != null) 
		{
			ProcessInput(false, false, true, DrawIndicator.inst.position);
		}
		
		UserInfoManager.Save();
		
		if (pause) 
		{
			FlurryAndroid.onEndSession();
		} 
		else 
		{
			FlurryAndroid.onStartSession(AdsManager.fluryKey, true, false);
		}
		
		// On resume during play, the hint count display is refreshed, since the count may have
		// changed while the app was paused.
		if (!pause && IsGameState(GS_GAMESCREEN))
		{
			GUIManager.inst.UpdateHintAmountDisplay(false);
		}
	}

	/// <summary>
	/// True only if every bit of state is set in gameState. For example, IsGameState(GS_MENU) holds
	/// in GS_MENU_LEVEL too, while IsGameState(GS_MENU_LEVEL) fails in plain GS_MENU.
	/// </summary>
	public bool IsGameState(uint state) 
	{
		return (gameState & state) == state;
	}
	
	/// <summary>
	/// Called when a release completes the board. Story mode scores and opens the summary. Speed
	/// mode counts a filled board and starts a scene transition.
	/// </summary>
	private void OnGameBoardComplete() 
	{
		if (IsGameState(GS_STORYMODE)) 
		{
			// Stars: one for finishing, one for filling every tile, and one for using exactly
			// parScore moves. For example, a filled board solved in par gives 3.
			sessionStars 											= 1;
			
			if (TileManager.inst.isAllTilesFilled) sessionStars++;
			if (moveMade == parScore) sessionStars++;
			
			// The ending comic is due when this level is the only one left uncleared in a world
			// with a fixed level count.
			playEndingComic 										= !worldData.isUnlimitedLevel && userInfo.currentStoryWorldData.totalStoryClearedLevels == worldData.levelCount - 1 && !userInfo.currentStoryWorldData.IsStoryLevelCleared(userInfo.gameId);
			
			// The next level is unlocked only when play came from the level menu.
			if (HasMenuTrace(GS_MENU_LEVEL)) UnlockNextStoryLevel();
			
			// Keeps the best star count and never lowers it. Worlds with unlimited levels store no
			// stars.
			if (userInfo.currentStoryLevelStars < sessionStars && !worldData.isUnlimitedLevel) userInfo.currentStoryLevelStars = sessionStars;
			
			Dictionary<string, string> aData 						= new Dictionary<string, string>();
			LevelData levelData 									= worldData.levelData[userInfo.gameId];
			aData["UserId"]											= SystemInfo.deviceUniqueIdentifier;
			aData["BoardId"]										= levelData.boardId.ToString("0000");
			// Level code is the two-digit world number (1-based) followed by the three-digit level
			// index. For example, world 0 and level 7 give "01007".
			aData["Level"]											= (worldData.worldId + 1).ToString("00") + userInfo.gameId.ToString("000");
			aData["World"]											= worldData.id.ToString();
			aData["Stars"]											= sessionStars.ToString();
			aData["Moves"]											= moveMade.ToString();
			FlurryAndroid.logEvent("CompleteLevel", aData, false);
			
			gameState 												|= GS_POPUP_MGS_SUMMARY;
			
			if (!IsGameState(GS_TUTORIAL))
			TileManager.inst.OnStoryGameFinished();
		} 
		else if (IsGameState(GS_SPEEDMODE)) 
		{
			// A board that is complete but not fully filled gives no reward and no cleared count.
			if (TileManager.inst.isAllTilesFilled) 
			{
				speedModeBoardsCleared++;
				speedModeReward = true;
			}
			
			Background.inst.StartSceneTransition();
		}
	}
	
	public void UnlockNextStoryLevel()
	{
		// Does nothing on the last level or in worlds with unlimited levels.
		if (!worldData.isUnlimitedLevel && userInfo.gameId < worldData.levelCount - 1) userInfo.currentStoryWorldData.SetStoryLevelUnlocked(userInfo.gameId + 1, true);
	}
	
	/// <summary>
	/// Resets the idle countdown and stops any hint effect. PauseHintFx stops the effect but leaves
	/// the countdown alone.
	/// </summary>
	private void StopHintFx() 
	{
		inputTimeout = gameConfig.hintFxTimeout;
		if (GUIManager.inst.isHintPlaying) GUIManager.inst.StopHintFx();
	}
	
	private void PauseHintFx()
	{
		if (GUIManager.inst.isHintPlaying) GUIManager.inst.StopHintFx();
	}
	
	/// <summary>
	/// Routes one input sample. It returns true when the sample belongs to a drag or a press on the
	/// board, or when a running hint is sped up. Popups, GUI buttons and input while a hint is
	/// running return false.
	/// </summary>
	private bool ProcessInput(bool pressed, bool hold, bool released, Vector2 inputPosition) 
	{
		// With a popup open, only the popup sees input, and nothing is drawn.
		if (IsGameState(GS_POPUP))
		{
			if (PopupManager.inst.isActive) 
			{
				PopupManager.inst.ProcessInput(pressed, hold, released, inputPosition);
				StopHintFx();
			}
			return false;
		} 
		else if (!DrawIndicator.inst.isVisible)
		{
			// With no drag in progress, GUI buttons take the input first. During a hint, any other
			// input only resets the idle timer.
			if (_setupReady && GUIManager.inst.ProcessInput(pressed, hold, released, inputPosition)) 
			{
				StopHintFx();
				return false;
			} 
			else if (hintProcessing) 
			{
				StopHintFx();
				return false;
			}
		} 
		else if (hintProcessing && inputPosition != crrntHintInput) 
		{
			// During a hint, only input away from the simulated finger is checked. A GUI hint
			// gesture switches the replay to immediate, and Update then finishes it in one frame.
			if (hintTimeScale < HINT_TIMESCALE_IMMEDIATE && GUIManager.inst.ProcessHintInput(pressed, hold, released, inputPosition)) 
			{
				hintTimeScale 										= HINT_TIMESCALE_IMMEDIATE;
				return true;
			} 
			else 
			{
				return false;
			}
		}
		
		// In the second tutorial step, drawing is blocked until a hint is running or the summary
		// is shown.
		if (IsGameState(GS_TUTORIAL) && userInfo.tutorialId == 2 && !IsGameState(GS_POPUP_MGS_SUMMARY) && activeHintPath == null) return false;
		
		// A drag is in progress: move the indicator, then either commit on release or extend the
		// path through the tile under the finger.
		if (activePath != null) 
		{
			//	Perform finger draw
			DrawIndicator.inst.SetPosition(inputPosition);
			
			//	No more drawing, conclude path
			if (released) 
			{
				//	Hide drawing indicator
				DrawIndicator.inst.Hide(0.1f);
				
				// Counts a move only when the committed element differs from the previous commit,
				// and tells the GUI how many moves are left below par.
				if (lastActiveElement != activePath.element) 
				{
					lastActiveElement 							= activePath.element;
					moveMade++;
					GUIManager.inst.NotifyMoveMade(parScore - moveMade);
				}
				
				Utils.Log("Commit Hardbreak");
				foreach(TilePath tp in pathList) tp.CommitHardBreak();
				
				// Runs before activeTile is cleared, because auto-snap measures adjacency from the
				// end of the path.
				ValidateAutoSnap();
				
				//	Spawn path underlay
				PathUnderlayManager.inst.SpawnPathUnderlay(activePath);
				
				//	Clear drawing
				activePath 										= null;
				activeTile 										= null;
				lastActiveTile 									= null;
				failedTile 										= null;
				
				bool isAllComplete 								= false;
				
				// Completion is checked only once there are as many paths as pairs. Every path
				// must be complete, and fill rules may stop it.
				if (pathList.Count == parScore) 
				{
					TileManager.inst.VerifyTilesFilled();
					
					isAllComplete 								= true;
					foreach (TilePath tp in pathList) 
					{
						if (!tp.completed) 
						{
							isAllComplete = false;
							break;
						}
					}
					
					if (IsGameState(GS_KEEP_PLAY)) 
					{
						if (!TileManager.inst.isAllTilesFilled) 
						{
							isAllComplete						= false;
						} 
						else 
						{
							gameState							&= ~GS_KEEP_PLAY;
						}
					}
					
					// In speed mode a complete but unfilled board shows a message and sets
					// GS_KEEP_PLAY, so the next release checks the filled state again.
					if (isAllComplete && IsGameState(GS_SPEEDMODE) && !TileManager.inst.isAllTilesFilled) 
					{
						isAllComplete 							= false;

						PopupManager.inst.SpawnPopupMessage("Fill the world with path to complete the level", false);
						gameState 								|= GS_KEEP_PLAY;
					}
					
					if (isAllComplete) 
					{
						OnGameBoardComplete();
					}
				}
				
				if (!isAllComplete) ValidateAnim();
				else
				{
					// On completion, story mode calms the cubes in a staggered coroutine, and
					// speed mode plays one cheer sound.
					if (IsGameState(GS_STORYMODE))
					{
						StartCoroutine(OnGameEndValidateAnim());
					}
					else
					{
						AudioManager.inst.PlayCubeHurraySfx();
					}
				}
			} 
			else 
			{
				// A move over a tile extends the path, and the indicator shows complete, valid or
				// invalid. Off the board it shows invalid.
				TileSprite aNode 								= HitTest(inputPosition);
				if (aNode != null) 
				{
					ValidateDraw(aNode);
					if (activePath.completed) 
					{
						DrawIndicator.inst.SetComplete(0.1f);
					} 
					else if (aNode.element == activePath.element) 
					{
						DrawIndicator.inst.SetActive(0.1f);
					} 
					else 
					{
						DrawIndicator.inst.SetInvalid(0.1f);
					}
				}
				else
				{
					DrawIndicator.inst.SetInvalid(0.1f);
				}
			}
			
			return true;
		}
		
		// A press starts a drag only on a tile that SetupActivePath accepts. The press still
		// returns true when it misses, so the touch counts as handled.
		if (pressed) 
		{
			TileSprite aTile											= HitTest(inputPosition);
			if (aTile && SetupActivePath(aTile)) 
			{
				DrawIndicator.inst.SetPosition(inputPosition);
				DrawIndicator.inst.SetColor(Element.colors[activePath.element], 0.125f);
				
				Utils.Log("Start Draw");
				//	Clear the current path
				PathUnderlayManager.inst.DespawnPathUnderlay(activePath.element);
			}
			
			return true;
		}
		else if (DrawIndicator.inst != null)
		{
			DrawIndicator.inst.SetPosition(inputPosition);
		}
		
		return false;
	}
	
	/// <summary>
	/// Starting on a key node resets that element's path (or creates it) with the node as its only
	/// tile. Starting on a path tile resumes that element's path and cuts off everything after the
	/// tile. It returns false for tiles with no path to join.
	/// </summary>
	private bool SetupActivePath(TileSprite tile) {
		if (tile.isKeyNode) {
			activeTile 								= tile;
			lastActiveTile							= null;
			failedTile 								= null;
			PathUnderlayManager.inst.DespawnPathUnderlay(tile.keyElement);
			
			foreach (TilePath ihp in pathList) {
				if (tile.isKeyNode && tile.keyElement == ihp.element) {
					ihp.Reset();
					ihp.Add(tile);
					activePath 						= ihp;
					ValidateAnim();
					return true;
				}
			}
			
			TilePath aTilePath 							= new TilePath();
			aTilePath.element 							= tile.keyElement;
			// The new path's id is its index in pathList.
			aTilePath.id 								= pathList.Count;
			aTilePath.Add(tile);
			
			pathList.Add(aTilePath);
			
			activePath 									= aTilePath;
			
			ValidateAnim();
			return true;
		} else {
			foreach (TilePath tp in pathList) {
				if (tile.element == tp.element) {
					if (tile.next != null) {
						tp.Remove(tile.next);
					}
					
					activePath							= tp;
					activeTile 							= tile;
					lastActiveTile						= null;
					failedTile 							= null;
					
					ValidateAnim();
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Extends, trims or reroutes the active path to take in the tile under the finger. It calls
	/// itself and the link finders, so they share and change activeTile, lastActiveTile and
	/// failedTile.
	/// </summary>
	private void ValidateDraw(TileSprite tile) {
		if (tile == activeTile) return;
		
		bool validNode		= tile.element == activePath.element;
		// A key node of a different element stops the draw. A key node whose key element matches
		// counts as valid even if its element field does not.
		if (tile.isKeyNode && !validNode) {
			validNode 		= tile.keyElement == activePath.element;
			if (!validNode)	return;
		}
		if (validNode) {
			// Going back over a tile already on the path trims the path after it, and every path
			// rechecks its soft breaks, since trimmed tiles may free tiles that were crossed.
			if (tile.next != null && activePath.Contains(tile)) {
				activePath.Remove(tile.next);
				activeTile 									= tile;
				lastActiveTile								= null;
				failedTile									= null;
				foreach (TilePath tp in pathList) {
					tp.ValidateSoftBreak();
				}
				ValidateAnim();
			} else if (tile.isKeyNode && tile != activePath.head) {
				// Reaching the other key node: it is joined if adjacent. Otherwise a straight or
				// diagonal link is tried, unless this node already failed.
				if (tile.isAdjacentTo(activeTile)) {
					activePath.Add(tile);
					lastActiveTile 							= activeTile;
					activeTile 								= tile;
					failedTile 								= null;
					ValidateAnim();
				} else if (tile != failedTile) {
					FindDirectLink(activeTile, tile, true);
				}
			}
		} else if (!activePath.completed) {
			// Crossing a tile of another path soft-breaks that path at the tile (shown by the
			// crazy animation) before the tile is added to the active path.
			if (tile.isAdjacentTo(activeTile)) {
				foreach (TilePath tp in pathList) {
					if (tile.element == tp.element) {
						tp.SoftBreak(tile);
						ValidateAnim();
						break;
					}
				}

				activePath.Add(tile);
				// lastActiveTile is kept only when the new tile is a key node, so the fallback
				// below can step back from it.
				lastActiveTile 								= tile.isKeyNode ? activeTile : null;
				activeTile 									= tile;
				failedTile 									= null;
			} else if (tile != failedTile) {
				FindDirectLink(activeTile, tile, true);
			}
		} else if (!tile.isAdjacentTo(activeTile)) {
			if (tile.isAdjacentTo(lastActiveTile)) 
			{
				ValidateDraw(lastActiveTile);
				ValidateDraw(tile);
			} 
			else if (FindDirectLink(lastActiveTile, tile, false)) 
			{
				ValidateDraw(lastActiveTile);
				ValidateDraw(tile);
			}
		}
	}
	
	/// <summary>
	/// Returns the next tile of a link walk, or null if it is blocked. It is blocked by a key node,
	/// or by a tile that belongs to another non-void element, unless that tile is the target. A
	/// blocked step records the target in failedTile.
	/// </summary>
	private TileSprite CheckNextDirectLink(TileSprite nextNode, TileSprite endNode) {
		if (nextNode != null && (nextNode.isKeyNode || (nextNode.element != ELEMENT.VOID && nextNode.element != activePath.element))) {
			if (nextNode != endNode) {
				failedTile = endNode;
				return null;
			}
		}
		return nextNode;
	}
	
	/// <summary>
	/// Walks a straight line in one of four directions, first to check and then, if performDraw, a
	/// second time feeding each tile to ValidateDraw. The first key node met ends the check: it
	/// passes if it is this path's own node.
	/// </summary>
	private bool FindDirectLinkDir(TileSprite startNode, TileSprite endNode, bool top, bool bottom, bool left, bool right, bool performDraw) {
		
		// The first tutorial step allows only horizontal straight links.
		if (IsGameState(GS_TUTORIAL) && userInfo.tutorialId == 1)
		{
			if (top || bottom)
				return false;
		}
		
		TileSprite currNode			= startNode;
		
		do {
			if (top) {
				currNode			= currNode.top;
			}
			else if (bottom) {
				currNode			= currNode.bottom;
			}
			else if (left) {
				currNode			= currNode.left;
			}
			else {
				currNode			= currNode.right;
			}
			
			if (currNode == null) return false;
			
			if (currNode.isKeyNode) {
				// A key node of another element fails the link. So does any key node when the
				// completed path is being steered to an empty tile.
				if (currNode.keyElement != activePath.element || (activePath.completed && endNode.element == ELEMENT.VOID)) {
					failedTile 		= endNode;
					return false;
				}
				break;
			}
		} while (currNode != endNode);
		
		if (!performDraw) {
			return true;
		}
		
		currNode = startNode;
		
		do {
			if (top) {
				currNode			= currNode.top;
			}
			else if (bottom) {
				currNode			= currNode.bottom;
			}
			else if (left) {
				currNode			= currNode.left;
			}
			else {
				currNode			= currNode.right;
			}
			
			if (currNode == null) {
				return false;
			}
			
			ValidateDraw(currNode);
		} while (activePath != null && currNode != endNode && !activePath.completed);
		
		return true;
	}
	
	/// <summary>
	/// Walks a staircase towards a diagonal target: each round takes one vertical step and then one
	/// horizontal step. If the vertical step is blocked, it tries horizontal first and then
	/// vertical. Diagonal links are disabled in every tutorial.
	/// </summary>
	private bool FindDiagonalLinkDir(TileSprite startNode, TileSprite endNode, bool top, bool bottom, bool left, bool right, bool performDraw) {
		if (IsGameState(GS_TUTORIAL))
			return false;
		
		TileSprite currNode			= startNode, prevNode;
		// Cleared here because CheckNextDirectLink uses failedTile to signal a blocked step within
		// this walk.
		failedTile					= null;
		
		/// Prioritize vertical movement
		do {
			prevNode = currNode;
			
			// The vertical direction is chosen first since exactly one of top or bottom is set.
			// The later expressions that read right or left give the horizontal step.
			currNode				= top ? CheckNextDirectLink(currNode.top, endNode) : (bottom ? CheckNextDirectLink(currNode.bottom, endNode) : (left ? CheckNextDirectLink(currNode.left, endNode) : CheckNextDirectLink(currNode.right, endNode)));
			
			if (currNode == null || failedTile != null) {
				currNode 			= prevNode;
				failedTile			= null;
				currNode			= right ? CheckNextDirectLink(currNode.right, endNode) : (left ? CheckNextDirectLink(currNode.left, endNode) : CheckNextDirectLink(currNode.bottom, endNode));
				if (currNode != null && failedTile == null) {
					currNode = top ? CheckNextDirectLink(currNode.top, endNode) : (bottom ? CheckNextDirectLink(currNode.bottom, endNode) : (left ? CheckNextDirectLink(currNode.left, endNode) : CheckNextDirectLink(currNode.right, endNode)));
				}
			} else {
				currNode			= right ? CheckNextDirectLink(currNode.right, endNode) : (left ? CheckNextDirectLink(currNode.left, endNode) : CheckNextDirectLink(currNode.bottom, endNode));
			}
			
			// Fails if both orders are blocked in a round. Since each round moves one step on each
			// axis, an endNode not on the exact diagonal is not reached unless a step hits null.
			if (currNode == null || failedTile != null) {
				return false;
			}
		} while (currNode != endNode);
		
		if (!performDraw) {
			return true;
		}
		
		// Second pass: the check passed, so the same walk is repeated and every tile on it goes
		// through ValidateDraw.
		currNode					= startNode;
		
		do {
			prevNode = currNode;
			
			currNode				= top ? CheckNextDirectLink(currNode.top, endNode) : (bottom ? CheckNextDirectLink(currNode.bottom, endNode) : (left ? CheckNextDirectLink(currNode.left, endNode) : CheckNextDirectLink(currNode.right, endNode)));
			
			if (currNode == null || failedTile != null) {
				currNode 			= prevNode;
				failedTile			= null;
				currNode			= right ? CheckNextDirectLink(currNode.right, endNode) : (left ? CheckNextDirectLink(currNode.left, endNode) : CheckNextDirectLink(currNode.bottom, endNode));
				if (currNode != null && failedTile == null) {
					ValidateDraw(currNode);
					
					currNode = top ? CheckNextDirectLink(currNode.top, endNode) : (bottom ? CheckNextDirectLink(currNode.bottom, endNode) : (left ? CheckNextDirectLink(currNode.left, endNode) : CheckNextDirectLink(currNode.right, endNode)));
					ValidateDraw(currNode);
				}
			} else {
				ValidateDraw(currNode);
				
				currNode			= right ? CheckNextDirectLink(currNode.right, endNode) : (left ? CheckNextDirectLink(currNode.left, endNode) : CheckNextDirectLink(currNode.bottom, endNode));
				ValidateDraw(currNode);
			}
			
			ValidateDraw(currNode);
		} while (currNode != endNode && activePath != null);
		
		return true;
	}
	
	/// <summary>
	/// Chooses the link shape from world positions. Equal x means vertical, equal y means
	/// horizontal, and differences in |dx| and |dy| under 1 unit mean diagonal. Any other offset
	/// has no link and returns false. For example, dx 3 and dy -3 give a staircase going right and
	/// down.
	/// </summary>
	private bool FindDirectLink(TileSprite startNode, TileSprite endNode, bool performDraw) {
		Vector3 endNodePosition					= endNode.position;
		Vector3 startPosition					= startNode.position;
		if (Mathf.Approximately(endNodePosition.x, startPosition.x)) {
			if (endNodePosition.y > startPosition.y) {
				return FindDirectLinkDir(startNode, endNode, true, false, false, false, performDraw);
			}
			return FindDirectLinkDir(startNode, endNode, false, true, false, false, performDraw);
		}
		if (Mathf.Approximately(endNodePosition.y, startPosition.y)) {
			if (endNodePosition.x > startPosition.x) {
				return FindDirectLinkDir(startNode, endNode, false, false, false, true, performDraw);
			}
			return FindDirectLinkDir(startNode, endNode, false, false, true, false, performDraw);
		}
		
		// Diagonal
		float dx								= endNodePosition.x - startPosition.x;
		float dy								= endNodePosition.y - startPosition.y;
		if (Mathf.Abs(Mathf.Abs(dx) - Mathf.Abs(dy)) < 1f) {
			if (endNodePosition.y > startPosition.y) {
				if (endNodePosition.x > startPosition.x) {
					return FindDiagonalLinkDir(startNode, endNode, true, false, false, true, performDraw);
				}
				return FindDiagonalLinkDir(startNode, endNode, true, false, true, false, performDraw);
			} else {
				if (endNodePosition.x > startPosition.x) {
					return FindDiagonalLinkDir(startNode, endNode, false, true, false, true, performDraw);
				}
				return FindDiagonalLinkDir(startNode, endNode, false, true, true, false, performDraw);
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Sets each cube pair's animation from its path state, in this order: a soft-broken path is
	/// CRAZY, an incomplete active path is ACTIVE, another completed path is CALM, and all others
	/// are IDLE. A completed active path keeps its current animation.
	/// </summary>
	private void ValidateAnim() {	
		foreach(TilePath tp in pathList) {			
			if (tp.softBreak)
			{
				StartCoroutine(CubeManager.inst.SetAnimState(ANIM_STATE.CRAZY, tp, false));
			}
			else if (tp == activePath)
			{
				if (!tp.completed)
				{
					StartCoroutine(CubeManager.inst.SetAnimState(ANIM_STATE.ACTIVE, tp, false));
				}
			} 
			else if (tp.completed)
			{
				StartCoroutine(CubeManager.inst.SetAnimState(ANIM_STATE.CALM, tp, false));
				
				// Good job!!
				CubeManager.inst.OnPathCompleted(tp.element);
			}
			else 
			{
				StartCoroutine(CubeManager.inst.SetAnimState(ANIM_STATE.IDLE, tp, false));
			}
		} 
	}
	
	/// <summary>
	/// After a release, if the solution path of the element just committed has an end not yet drawn
	/// over, and the path stopped next to that end, the path is extended onto it. Only that
	/// element's first hint path is checked.
	/// </summary>
	private void ValidateAutoSnap() 
	{
		foreach (TilePath tp in hintList) 
		{
			if (lastActiveElement == tp.element)
			{
				TileSprite hintHead						= tp.tiles[0];
				TileSprite hintTail						= tp.tiles[tp.tiles.Count - 1];
				if (hintHead.pathSprite == null)
				{
					if (activeTile.isAdjacentTo(hintHead))
					{
						ValidateDraw(hintHead);
						ValidateAnim();
					}
				} 
				else if (hintTail.pathSprite == null)
				{
					if (activeTile.isAdjacentTo(hintTail))
					{
						ValidateDraw(hintTail);
						ValidateAnim();
					}
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Calms every pair in a copy of the list, waiting 10–50 ms at random between them. The wait
	/// stops once the total passes 0.2 s, and the remaining pairs are calmed with no further wait.
	/// </summary>
	private IEnumerator OnGameEndValidateAnim() 
	{
		float waitTime					= 0;
		float totalTime					= 0;
		List<TilePath> tempList			= new List<TilePath>(pathList);
		foreach (TilePath tp in tempList) 
		{			
			StartCoroutine(CubeManager.inst.SetAnimState(ANIM_STATE.CALM, tp, true));
			
			// Good job!!
			CubeManager.inst.OnPathCompleted(tp.element);
			
			waitTime					= UnityEngine.Random.Range(0.010f, 0.050f);
			totalTime					+= waitTime;
			
			if (totalTime > 0.2f) break;
			
			yield return new WaitForSeconds(waitTime);
		}
		
		tempList.Clear();
	}
	
	public void OnUserResetBoard()
	{
		StartCoroutine(OnBoardReset());
	}
	
	/// <summary>
	/// Sets every solution pair to idle after a reset, with 125–150 ms gaps that stop once the
	/// total passes 0.3 s.
	/// </summary>
	IEnumerator OnBoardReset()
	{
		float waitTime					= 0;
		float totalTime					= 0;
		
		foreach (TilePath tp in hintList)
		{
			StartCoroutine(CubeManager.inst.SetAnimState(ANIM_STATE.IDLE, tp, true));
			
			CubeManager.inst.OnPathCompleted(tp.element);
			
			waitTime					= UnityEngine.Random.Range(0.125f, 0.15f);
			totalTime					+= waitTime;
			
			if (totalTime > 0.3f) break;
			
			yield return new WaitForSeconds(waitTime);				
		}
	}
	
	/// <summary>
	/// Clears the given menu's bits and any older trace, then records the menu in the trace bits.
	/// For example, GS_MENU_LEVEL (0x11000000) leaves the trace 0x1100.
	/// </summary>
	public void LeaveMenuWithTrace(uint GS_DEBUG_MENU_X) {
		gameState						&= ~(GS_DEBUG_MENU_X | GS_MENU_TRACE_MASK);
		gameState						|= (GS_DEBUG_MENU_X >> 16);
	}
	
	/// <summary>
	/// True when the trace is exactly the given menu's shifted bits, so only the most recent menu
	/// matches.
	/// </summary>
	public bool HasMenuTrace(uint GS_DEBUG_MENU_X) {
		return (gameState & GS_MENU_TRACE_MASK) == (GS_DEBUG_MENU_X >> 16);
	}
	
	/// <summary>
	/// Resets the board for the current mode. It returns false when speed mode must fetch a random
	/// board first; onRandomBoardFinishedReset then finishes the reset.
	/// </summary>
	public bool Reset(int boardTiles, bool fullReset)
	{
		if (IsGameState(GS_STORYMODE))
		{
			ResetHintPath(fullReset);
			TileManager.inst.DebugResetBoard(boardTiles, fullReset);
		}
		else if (IsGameState(GS_SPEEDMODE)) 
		{
			if (fullReset)
			{				
				// Speed mode from the world menu picks a random unplayed level of the current
				// world, rebuilding the list once it is empty, and loads that level's board.
				if (HasMenuTrace(GS_MENU_WORLD) && !worldData.isUnlimitedLevel)
				{
					int aCount 											= speedModeGameList.Count;
					
					if (aCount == 0) aCount 							= GenerateSpeedModeGameList();

					int randomId 										= UnityEngine.Random.Range(0, aCount);
					userInfo.gameId										= int.Parse(speedModeGameList[randomId]);
					speedModeGameList.RemoveAt(randomId);
					
					BOARD_TYPE boardType 								= worldData.levelData[userInfo.gameId].boardType;
					int boardId 										= worldData.levelData[userInfo.gameId].boardId;		
					
					BoardDataManager.LoadBoardData(boardType, boardId);
				}
				else
				{
					PopupManager.inst.StartServerCommunication();
					StartCoroutine(BoardDataManager.RandomBinaryBoardData(this, onRandomBoardFinishedReset));
					return false;
				}
			}
			// A partial reset clears the drawing, and only a full reset restarts the round's
			// timer, count and reward.
			TileManager.inst.DebugResetBoard(userInfo.tileSpan, fullReset);
			
			if (fullReset) 
			{
				speedModeBoardsCleared											= 0;
				speedModeCountdown												= speedModeDuration;
				speedModeReward													= false;
			}
		}
		
		sessionTime															= 0;
		
		return true;
	}
	
	/// <summary>
	/// Callback after a random board arrives: closes the game popups, resets the board fully, and
	/// restarts the speed round.
	/// </summary>
	private void onRandomBoardFinishedReset()
	{
		gameState																&= ~GS_POPUP_MGS_MASK;
		TileManager.inst.DebugResetBoard(userInfo.tileSpan, true);
		speedModeBoardsCleared													= 0;
		speedModeCountdown														= speedModeDuration;
		speedModeReward															= false;
		sessionTime																= 0;
		PopupManager.inst.EndServerCommunication();
	}
	
	public void StartSpeedMode(int levelSchemeId, int cubeSchemeId, int gridSize)
	{
		// Keeps only the menu trace, clearing menu and popup bits, then enters speed mode. The
		// menu trace is kept so GotoMenu can return.
		gameState 						&= GS_MENU_TRACE_MASK; 
		gameState 						|= GS_SPEEDMODE;
		boardReady						= false;
		
		this.levelSchemeId				= levelSchemeId;
		this.cubeSchemeId				= cubeSchemeId;
		
		speedModeBoardsCleared			= 0;
		speedModeCountdown				= speedModeDuration;
		
		//	Setup board size
		TileManager.inst.tilesX 		= TileManager.inst.tilesY = gridSize;

		AudioManager.inst.VolumeDownBGM();
		speedModeGameList.Clear();
		GenerateSpeedModeGameList();
		VerifyInterstitial();
		sessionTime						= 0;
		AchievementManager.NotifySpeedModeStart();
		inputTimeout					= gameConfig.hintFxTimeout;
		GenerateBoard();
	}
	
	/// <summary>
	/// Enters story mode with the world's schemes and size. If an opening comic plays,
	/// DoStartStoryMode is left for the comic flow to call; otherwise it runs now.
	/// </summary>
	public void StartStoryMode()
	{
		gameState 						&= GS_MENU_TRACE_MASK;
		levelSchemeId 					= worldData.levelSchemeId;
		cubeSchemeId 					= worldData.cubeSchemeId;
		TileManager.inst.tilesX 		= TileManager.inst.tilesY = userInfo.tileSpan;
		
		Utils.LogWarning("BEGIN ComicManager.inst.PlayOpening()");
		if (!ComicManager.inst.PlayOpening()) 
		{
			Utils.LogWarning("DoStartStoryMode()");
			DoStartStoryMode(true);
			Utils.LogWarning("DoStartStoryMode() : Done");
		}
	}
	
	public void DoStartStoryMode(bool generateBoard = true)
	{
		gameState 						|= GS_STORYMODE;
		// Passing false marks the board as already generated, so GenerateBoard does nothing.
		boardReady						= !generateBoard;
		AudioManager.inst.VolumeDownBGM();
		VerifyInterstitial();
		sessionTime 					= 0;
		AchievementManager.NotifyStoryModeStart();
		inputTimeout					= gameConfig.hintFxTimeout;
		GenerateBoard ();
	}
	
	/// <summary>
	/// Turns interstitials on in the saved config when they are off, at the start of a mode.
	/// </summary>
	private void VerifyInterstitial()
	{
		if (!gameConfig.showInterstitial) 
		{
			gameConfig.showInterstitial = true;
			GameConfigManager.Save();
		}
	}
	
	/// <summary>
	/// Starts the exit visuals and records whether to move to the next world. The state change is
	/// left to code that runs later.
	/// </summary>
	public void SoftExitGameScreen(bool moveToNextWorld) 
	{
		AudioManager.inst.PlayGUIExitSfx();
		AudioManager.inst.VolumeUpBGM();
		DrawIndicator.inst.Hide(0.1f);
		MainMenu.inst.SpawnSpaceBackground();
		specialMoveWorldRight 									= moveToNextWorld;
	}
	
	/// <summary>
	/// Clears playEndingComic before playing so GotoNextScene does not trigger it twice. If no
	/// ending comic plays, the finished handler runs at once.
	/// </summary>
	private void PlayEndingComic() 
	{
		AudioManager.inst.PlayGUIExitSfx();
		AudioManager.inst.VolumeUpBGM();
		DrawIndicator.inst.Hide(0.1f);
		BoardManager.inst.isActive 								= false;
		MainMenu.inst.SpawnSpaceBackground();
		playEndingComic 										= false;
		if (!ComicManager.inst.PlayEnding()) 
		{
			OnEndingComicFinished();
		}
	}
	
	public void OnEndingComicFinished() 
	{
		// Restores the last menu from its trace, clears level-menu bits and opens the story world
		// screen. For example, trace 0x1100 becomes 0x11000000, which is cleared to 0 and then
		// becomes GS_MENU_WORLD_STORY.
		if (specialMoveWorldRight)
		{
			gameState 											&= GS_MENU_TRACE_MASK;
			gameState											<<= 16;
			gameState											&= ~GS_MENU_LEVEL;
			gameState											|= GS_MENU_WORLD_STORY;
			MainMenu.inst.SpawnWorldScreen();
		} 
		else 
		{
			GotoMenu ();
		}
	}
	
	/// <summary>
	/// Restores the menu recorded in the trace: keeping the trace and shifting left by 16 gives
	/// back the menu flags. For example, trace 0x1020 becomes 0x10200000, which is GS_MENU_WORLD.
	/// </summary>
	public void GotoMenu() 
	{
		AudioManager.inst.PlayGUIExitSfx();
		AudioManager.inst.VolumeUpBGM();
		
		// The mode is read before the mask below clears the story bits, so the world screen opens
		// on the tab of the mode just played.
		uint aGameStateMode										= GS_SPEED_MASK;
		if (IsGameState(GS_STORYMODE))							aGameStateMode = GS_STORY_MASK;
			
		gameState 												&= GS_MENU_TRACE_MASK;
		gameState 												<<= 16;
		
		DrawIndicator.inst.Hide(0.1f);
		BoardManager.inst.isActive 								= false;
		playEndingComic 										= false;
		
		if (IsGameState(GS_MENU_WORLD)) 
		{
			//	Back to world menu
			
				Utils.LogWarning("Main:GotoMenu ");
			float aRandomChance									= UnityEngine.Random.Range(0f, 1f);
			
				Utils.LogWarning("Main:GotoMenu :RandomChance:" + aRandomChance);
			if (aRandomChance < 0.5f)
			{
					Utils.LogWarning("Main.GotoMenu");
			}
			gameState 									|= aGameStateMode;
			
			// Half the returns to the world menu request an interstitial.
			if(UnityEngine.Random.Range(0f, 1f) < 0.5f)
				AdsManager.RequestAndDisplayInterstitial(2u);
			
			MainMenu.inst.SpawnWorldScreen();
		} 
		else if (IsGameState(GS_MENU_LEVEL)) 
		{
			MainMenu.inst.SpawnLevelScreen();
		}
	}
	
	#region Hit Test
	/// <summary>
	/// Returns the board tile under a screen point, or null. Tiles that belong to another element
	/// during a drag get a fitted collider first, so the finger can pass between them.
	/// </summary>
	private TileSprite HitTest(Vector2 touch) 
	{
		if (TileManager.inst != null)
		{
			bool specialHitTest 							= false;
			Ray r 											= camera.camera.ScreenPointToRay(new Vector3(touch.x, touch.y, 0));
			
			foreach (Transform tile_t in TileManager.inst.boardTiles) 
			{
				TileSprite tile				= TileManager.inst.GetTileSprite(tile_t);
				
				// A tile needs special testing when, during a drag, it is another element's key
				// node or carries another element's path.
				specialHitTest 				= (tile.isKeyNode && isPathDrawing && tile.keyElement != activePath.element) || 
												(tile.pathSprite != null && activePath != null && tile.element != activePath.element);
				if (specialHitTest) tile.fitPathCollision();
				Bounds b 					= tile.collider.bounds;
				
				if (b.IntersectRay(r)) 
				{
					if (specialHitTest) 
					{
						// A hit on the fitted collider returns the tile and restores its scale and
						// offset.
						tile.transform.localScale = Vector3.one;
						tile.offset = Vector3.zero;
					}
					return tile;
				} 
				else if (specialHitTest) 
				{
					tile.resetCollision();
					// The touch missed the fitted collider but hits the full one, so it is near an
					// edge. The neighbour on the side of the touch is taken instead. For example,
					// a touch right of the centre (diffX < 0) picks tile.right.
					if (tile.collider.bounds.IntersectRay(r)) 
					{
						float diffX = tile.collider.bounds.center.x - r.origin.x;
						float diffY = tile.collider.bounds.center.y - r.origin.y;
						
						tile.fitPathCollision();
						
						TileSprite adjacentTile;
						if (Mathf.Abs(diffX) > Mathf.Abs(diffY)) {
							adjacentTile						= (diffX < 0) ? tile.right : tile.left;
						} else {
							adjacentTile						= (diffY < 0) ? tile.top : tile.bottom;
						}
						
						if (adjacentTile != null) tile			= adjacentTile;
						
						// The neighbour is accepted only if it is empty or already belongs to the
						// drawn element.
						if (tile != null && tile.element != ELEMENT.VOID && tile.element != activePath.element) tile = null;
						
						return tile;
					} 
					else if (tile.pathSprite != null) 
					{
						tile.fitPathCollision();
					}
				}
			}
		}
		
		return null;
	}
	#endregion
	
	public void SetupElement(int[,] hintKeys, ELEMENT element, ELEMENT pathElement) 
	{
		StartCoroutine(SetupElementAsync(hintKeys, element, pathElement));
	}

	/// <summary>
	/// Places the two end nodes of one pair, then builds its solution path from hintKeys, an [n, 2]
	/// array of waypoint coordinates (Length 2n, so pairs = n).
	/// </summary>
	IEnumerator SetupElementAsync(int[,] hintKeys, ELEMENT element, ELEMENT pathElement) 
	{
		int pairs								= hintKeys.Length >> 1;
		int lastId								= pairs - 1;
			
		TileManager.inst.SetupNode(hintKeys[0, 0], hintKeys[0, 1], element, pathElement);
		yield return new WaitForSeconds(0.001f);
		
		TileManager.inst.SetupNode(hintKeys[lastId, 0], hintKeys[lastId, 1], element, pathElement);
		
		TilePath ip								= new TilePath();
		ip.element								= pathElement;
		
		bool solidLine							= false;
		int x, y, a, b, c;
		
		// Adds each waypoint and then the tiles strictly between it and the next one, along the
		// shared row or column. For example, (1,1) then (1,4) adds (1,2) and (1,3). Waypoints that
		// share neither axis add nothing in between.
		for (int i = 0; i < pairs; i++) {
			x									= hintKeys[i, 0];
			y									= hintKeys[i, 1];
			
			if (solidLine) 
				ip.Add(TileManager.inst.GetTileSprite(x, y));
			else
				ip.SoftAdd(TileManager.inst.GetTileSprite(x, y));
			
			if (i < lastId) {
				a								= hintKeys[i + 1, 0];
				b								= hintKeys[i + 1, 1];
				if (x == a) {
					c							= y;
					if (y < b) {
						while ((c += 1) < b) {
							if (solidLine) 
								ip.Add(TileManager.inst.GetTileSprite(x, c));
							else
								ip.SoftAdd(TileManager.inst.GetTileSprite(x, c));
						}
					} else {
						while ((c -= 1) > b) {
							if (solidLine) 
								ip.Add(TileManager.inst.GetTileSprite(x, c));
							else
								ip.SoftAdd(TileManager.inst.GetTileSprite(x, c));
						}
					}
				} else if (y == b) {
					c							= x;
					if (x < a) {
						while ((c += 1) < a) {
							if (solidLine) 
								ip.Add(TileManager.inst.GetTileSprite(c, y));
							else
								ip.SoftAdd(TileManager.inst.GetTileSprite(c, y));
						}
					} else {
						while ((c -= 1) > a) {
							if (solidLine) 
								ip.Add(TileManager.inst.GetTileSprite(c, y));
							else
								ip.SoftAdd(TileManager.inst.GetTileSprite(c, y));
						}
					}
				}
			}
		}
		hintList.Add(ip);
	}
	
	/// <summary>
	/// Stops any hint replay and hides the indicator. A full reset also releases and forgets the
	/// solution paths.
	/// </summary>
	private void ResetHintPath(bool fullReset) 
	{
		if (fullReset) 
		{
			foreach (TilePath ihp in hintList) 
			{
				ihp.SoftReset();
			}
			hintList.Clear();
		}
		activeHintPath 									= null;
		nextHintId 										= 0;
		hintProcessing 									= false;
		hintStarted										= false;
		
		if (DrawIndicator.inst != null)
		{
			DrawIndicator.inst.Hide(0.1f);
		}
		
		GUIManager.inst.NotifyHintProcessingEnded();
	}

	/// <summary>
	/// Finds a solution path to replay, with filters. searchExistPathOnly looks only at elements
	/// the player has started, and searchNonCompletePathOnly skips elements the player has
	/// completed. Without canBreakPlayerPath, the hint's tiles may only be empty or already its
	/// element; with it, a hint may differ from and break the player's work.
	/// </summary>
	private TilePath SearchHintPath(bool searchExistPathOnly, bool searchNonCompletePathOnly, bool canBreakPlayerPath)
	{
		// search exist path
		if (searchExistPathOnly) 
		{
			foreach (TilePath ip in pathList) 
			{
				if (searchNonCompletePathOnly && ip.completed) continue;
				// search the identical hints
				foreach (TilePath iph in hintList) 
				{
					if (ip.element == iph.element) 
					{
						if (canBreakPlayerPath) 
						{
							// path which has same element found.
							
							// compare if the path is identical
							if (!ip.completed || ip.tiles.Count != iph.tiles.Count) 
							{
								return iph;	
							}
							
							// compare if the tiles are identical
							if (ip.tiles.Count == iph.tiles.Count) 
							{
								bool pathIdentical;
								foreach (TileSprite node in ip.tiles) 
								{
									pathIdentical 					= false;
									foreach (TileSprite test in iph.tiles) 
									{
										if (Mathf.Approximately(node.transform.position.x, test.transform.position.x) &&
											Mathf.Approximately(node.transform.position.y, test.transform.position.y)) 
										{
											pathIdentical 			= true;
											break;
										}
									}
									
									if (!pathIdentical) 
									{
										return iph;
									}
								}
							}
						} 
						else 
						{
							// Non-breaking mode accepts the hint only if none of its tiles is
							// taken by another element.
							bool hinter				= true;
							for (int i = 0; i < iph.tiles.Count; i++)
							{
								TileSprite test 	= iph.tiles[i];
								if (!test.isEmpty && test.element != iph.element) 
								{
									hinter 			= false;
									break;
								}
							}
							
							if (hinter) return iph;
						}
					}
				}
			}
		} 
		// search others
		else 
		{
			// Here every hint is considered, including elements the player has not started. The
			// completed filter skips a hint whose element has a completed player path.
			bool pathIdentical;
			foreach (TilePath iph in hintList) 
			{
				pathIdentical 										= true;
				if (searchNonCompletePathOnly) 
				{
					foreach (TilePath ip in pathList) 
					{
						if (ip.element == iph.element)
						{
							// If it is completed path, then continue.
							if (ip.completed)
							{
								pathIdentical 						= false;
							}
	
							break;
						}
					}
					
					if (!pathIdentical) continue;
				}
				
				if (canBreakPlayerPath) 
				{
					foreach (TilePath ip in pathList) 
					{
						if (ip.element == iph.element) 
						{
							// Breaking mode here skips only hints whose completed player path
							// already has the same length.
							if (ip.completed && ip.tiles.Count == iph.tiles.Count) 
							{
								pathIdentical						= false;
							}
							break;
						}
					}
					if (!pathIdentical) continue;
					
					return iph;
				} 
				else 
				{
					for (int i = 0; i < iph.tiles.Count; i++)
					{
						TileSprite test 							= iph.tiles[i];
						if (!test.isEmpty && test.element != iph.element) 
						{
							pathIdentical 							= false;
							break;
						}
					}
				}
				
				if (pathIdentical)  return iph;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Uses one hint, decrementing the count when it is positive; the search runs either way. Each
	/// search is less strict than the last: first a started, incomplete path without conflicts;
	/// then any unblocked path; then incomplete paths the hint may break; then completed ones; then
	/// anything. The first match starts a replay that Update drives.
	/// </summary>
	public void UseHint() 
	{
		if (userInfo.hintCount > 0) 
		{
			userInfo.hintCount--;
		}

		// Search exist path
		activeHintPath									= SearchHintPath(true, true, false);

		// Search empty path, have not path, not conflict with exist path
		if (activeHintPath == null) activeHintPath 		= SearchHintPath(false, true, false);

		// Search breaking path can overwrite player's drawing
		if (activeHintPath == null) activeHintPath 		= SearchHintPath(true, true, true);

		// Search breaking completed path
		if (activeHintPath == null) activeHintPath 		= SearchHintPath(true, false, true);

		// Break and overwrite
		if (activeHintPath == null) activeHintPath 		= SearchHintPath(false, false, true);
		
		if (activeHintPath != null) 
		{
			nextHintId 									= 0;
			DrawIndicator.inst.SetPosition(startHintInput);
			DrawIndicator.inst.SetColor(Color.white, 0.25f);
			
			TileSprite firstNode						= activeHintPath.tiles[nextHintId];
			
			targetHintInput.x 							= firstNode.transform.position.x - camera.transform.position.x;
			targetHintInput.y 							= firstNode.transform.position.y - camera.transform.position.y;
			
			hintProcessing 								= true;
			// The first leg goes from startHintInput to the first tile, in 0.125 s in story mode
			// and 0.0001 s otherwise.
			hintTimeScale 								= 1 / (IsGameState(GS_STORYMODE) ? HINT_START_TIME_STORY : HINT_START_TIME_FAST);
			t 											= 0;
		}
		
		// The analytics event is logged even when no hint path was found.
		LevelData levelData 							= worldData.levelData[userInfo.gameId];
		
		Dictionary<string, string> aData 				= new Dictionary<string, string>();
		aData["UserId"]									= SystemInfo.deviceUniqueIdentifier;
		aData["GameMode"]								= IsGameState(GS_STORYMODE) ? "Story" : "Speed";
		aData["BoardId"]								= levelData.boardId.ToString("0000");
		aData["Level"]									= (worldData.worldId + 1).ToString("00") + userInfo.gameId.ToString("000");
		aData["World"]									= worldData.id.ToString();
		FlurryAndroid.logEvent("HintUsed", aData, false);
		
		// In the second tutorial step, using a hint removes the highlight and the screen block.
		if (IsGameState(GS_TUTORIAL) && userInfo.tutorialId == 2)
		{
			PopupManager.inst.DespawnHilightMask();
			PopupManager.inst.DespawnScreenBlock();
		}
		
		AchievementManager.NotifyHintUsed();
	}
	
	public void IncreaseSpeedModeTimer()
	{
		// Steps the duration up through 5, 30, 60, 120 and 240 seconds. At 240, or at any other
		// value, it stays unchanged.
		if (speedModeDuration == SPEED_MODE_5) 		speedModeDuration = SPEED_MODE_30;
		else if (speedModeDuration == SPEED_MODE_30) 	speedModeDuration = SPEED_MODE_60;
		else if (speedModeDuration == SPEED_MODE_60) 	speedModeDuration = SPEED_MODE_120;
		else if (speedModeDuration == SPEED_MODE_120) 	speedModeDuration = SPEED_MODE_240;
	}
	
	public void DecreseSpeedModeTimer()
	{
		// Steps the duration down through the same values and stops at 5.
		if (speedModeDuration == SPEED_MODE_240) 		speedModeDuration = SPEED_MODE_120;
		else if (speedModeDuration == SPEED_MODE_120) 	speedModeDuration = SPEED_MODE_60;
		else if (speedModeDuration == SPEED_MODE_60) 	speedModeDuration = SPEED_MODE_30;
		else if (speedModeDuration == SPEED_MODE_30) 	speedModeDuration = SPEED_MODE_5;
	}

	//	n : Number Of Element
	ELEMENT[] GetElement(int numElements)
	{
		// Takes the cube elements of the first numElements entries of the current cube scheme, in
		// order. Pair i of the board gets entry i.
		CubeScheme aCubeScheme	= CubeSchemeManager.schemes[cubeSchemeId];
		ELEMENT[] element		= new ELEMENT[numElements];
		for (int i = 0; i < numElements; i++)
		{
			element[i]			= aCubeScheme.cubeInfo[i].element;
		}
		return element;
	}
	
	ELEMENT[] GetPathElement(int numElements)
	{
		// Same as GetElement, but takes each entry's path element.
		CubeScheme aCubeScheme	= CubeSchemeManager.schemes[cubeSchemeId];
		ELEMENT[] element		= new ELEMENT[numElements];
		for (int i = 0; i < numElements; i++)
		{
			element[i]			= aCubeScheme.cubeInfo[i].pathElement;
		}
		return element;
	}
	
	/// <summary>
	/// Clears every player path and the hint state for a new or repeated board. With bResetNodes,
	/// the nodes and solution paths are rebuilt from the loaded board data; otherwise the pair
	/// count comes from the cubes already placed.
	/// </summary>
	public void SetupBoard(bool bResetNodes) 
	{
		AdsManager.FetchFlurryClip();
		AudioManager.inst.ResetHappySfxRandList();
	
		/// Reset path
		if (pathList.Count > 0) 
		{
			foreach(TilePath tp in pathList) 
			{
				tp.Reset();
			}
			pathList.Clear();
		}
		
		activePath										= null;
		activeTile 										= lastActiveTile = failedTile = null;
		ResetHintPath(bResetNodes);
			
		PathUnderlayManager.inst.Despawn();
		
		if (bResetNodes)
		{
			StartCoroutine(SetupElementAsync());
		}
		else
		{
			parScore									= CubeManager.inst.PairCount;
			moveMade 									= 0;
			sessionStars 								= 0;
			lastActiveElement							= ELEMENT.VOID;
			GUIManager.inst.NotifyMoveMade(parScore);
			GUIManager.inst.ResetHintCrackFx();
		}
		
		// Tutorial
		if (IsGameState(GS_STORYMODE))
		{
			// The tutorial flag is set again for each board: only in world 0, while a tutorial
			// step is pending, and once the level index reaches that step. For example, tutorialId
			// 2 starts at gameId 1.
			gameState &= ~GS_TUTORIAL;
			if (userInfo.tutorialId > 0 && userInfo.storyWorldIdInt == 0 && userInfo.tutorialId <= userInfo.gameId + 1) 
			{
				gameState |=  GS_TUTORIAL;
				PopupManager.inst.SpawnHilightMask(userInfo.tutorialId == 1 ? TutorialHilight1[0] : TutorialHilight2, userInfo.tutorialId);
			}
		}
	}
	
	/// <summary>
	/// Places each pair a couple of milliseconds apart. GUI input stays blocked through _setupReady
	/// until all pairs are placed.
	/// </summary>
	IEnumerator SetupElementAsync()
	{
		_setupReady = false;
		
		BoardData boardData = BoardDataManager.boardData;
		ELEMENT[] element		= GetElement(boardData.pathCount);
		ELEMENT[] pathElement = GetPathElement(boardData.pathCount);

		parScore			= boardData.pathCount;
		moveMade 			= 0;
		sessionStars 		= 0;
		lastActiveElement	= ELEMENT.VOID;
		GUIManager.inst.NotifyMoveMade(parScore);
		GUIManager.inst.ResetHintCrackFx();
		
		for (int i = 0; i < boardData.pathCount; i++)
		{
			SetupElement(boardData.paths[i].points, element[i], pathElement[i]);
			yield return new WaitForSeconds(0.002f);
		}

		_setupReady = true;
	}

	/// <summary>
	/// Appends the indices of every level except the current one, and except the first two levels
	/// of world 0. It returns the new list length, and callers clear the list first.
	/// </summary>
	private int GenerateSpeedModeGameList() 
	{
		for (int i = 0; i < worldData.levelCount; i++) 
		{
			if (worldData.worldId == 0 && i < 2) continue;
			if (i != userInfo.gameId) speedModeGameList.Add(i.ToString());
		}
		
		return speedModeGameList.Count;
	}
	
	//	Play speed reward
	public void PlaySpeedModeReward()
	{
		// Adds the pending speed reward seconds to the countdown once and clears the flag.
		// Unlimited worlds read the reward by grid size: for example, tileSpan 7 reads index 2.
		if (speedModeReward)
		{
			int reward 				= worldData.isUnlimitedLevel ? (int)WorldDataManager.NonMappedWorldData(userInfo.tileSpan - 5).speedModeReward : (int)worldData.speedModeReward;
			GUIManager.inst.PlaySpeedReward(reward);
			speedModeCountdown		+= reward;
			speedModeReward 		= false;
		}
	}

	/// <summary>
	/// Moves to the next board. From a menu trace, speed mode picks a random level and adds the
	/// reward, while story mode goes to the next level, the ending comic or the menu. Without a
	/// trace, it moves through board ids and then through the valid board types.
	/// </summary>
	public void GotoNextScene()
	{
		BOARD_TYPE  boardType		= BOARD_TYPE.SIZE_5;
		int boardId					= 0;
	
		bool gameOver 				= false;
		if (HasMenuTrace(GS_MENU_LEVEL) || HasMenuTrace(GS_MENU_WORLD)) 
		{		
			int gameId = userInfo.gameId;
			
			if (IsGameState(GS_SPEEDMODE)) 
			{
			//	Add speed reward
				if (!worldData.isUnlimitedLevel)
				{
					PlaySpeedModeReward();
							
					//	Change game list when needed
					int aCount 			= speedModeGameList.Count;
					if (aCount == 0) 		aCount = GenerateSpeedModeGameList();

						//	Find next board
					if (aCount > 0) 
					{
						int randomId 	= UnityEngine.Random.Range(0, aCount);
						gameId 			= int.Parse(speedModeGameList[randomId]);
						speedModeGameList.RemoveAt(randomId);
					}
					else
					{
						gameOver		= true;
					}
				}
			}
			else
			{
				sessionTime 		= 0;
				
				if (playEndingComic) 
				{
					PlayEndingComic();
					return;
				}
				
				// On the last level of a fixed world, play stops and returns to the menu instead
				// of wrapping around.
				if (userInfo.gameId < worldData.levelCount - 1) 
				{
					gameId++;
				}
				else 
				{
					if (!worldData.isUnlimitedLevel)
					{
						Background.inst.PauseSceneTransition();
						GotoMenu();
						return;
					}
				}
			}
			
			userInfo.gameId 									= gameId;
			boardType 											= worldData.levelData[gameId].boardType;
			boardId 											= worldData.levelData[gameId].boardId;
			
			MainMenu.inst.DespawnSpaceBackground();
		}
		else
		{
			boardType 											= userInfo.boardType;
			boardId 											= userInfo.boardId;
			if (boardId < BoardDataManager.GetBoardCount(boardType) - 1) 
			{
				boardId++;
			}
			else 
			{
				do 
				{
					// After the last board of a type, the next valid type starts at board 0. Going
					// past SIZE_14 ends the game and returns to the menu.
					if (boardType < BOARD_TYPE.SIZE_14) 
					{
						boardType = boardType + 1;
					}
					else 
					{
						boardType 							= BOARD_TYPE.SIZE_5;
						gameOver							= true;
						break;
					}
				} while(!BoardDataManager.IsBoardTypeValid(boardType));
				
				boardId 										= 0;
			}
		}

		// Unlimited worlds fetch a random board asynchronously and return here. The callback
		// resets the board, so the game-over check below is skipped for them.
		if (!worldData.isUnlimitedLevel)
		{
			BoardDataManager.LoadBoardData(boardType, boardId);
		}
		else
		{
			PopupManager.inst.StartServerCommunication();
			StartCoroutine(BoardDataManager.RandomBinaryBoardData(this, onRandomBoardFinishedGoNextScene));
			return;
		}
		
		if (!gameOver) 
		{
			TileManager.inst.DebugResetBoard(userInfo.tileSpan, true);
		}
		else 
		{
			GotoMenu();
		}
	}
	
	/// <summary>
	/// Callback after a random board arrives for the next scene: resets the board with the saved
	/// size.
	/// </summary>
	public void onRandomBoardFinishedGoNextScene()
	{
		TileManager.inst.DebugResetBoard(userInfo.tileSpan, true);
		PopupManager.inst.EndServerCommunication();
	}
	
	/// <summary>
	/// Logs the names of the popup and tutorial flags that are set. GS_WAIT_FOR_SERVER is reported
	/// only while a popup is also set.
	/// </summary>
	public void DebugReportPopupStates() 
	{
		string allInfo = string.Empty;
		
		if (IsGameState(GS_POPUP)) 
		{
			if (IsGameState(GS_POPUP_END_SERVER)) 
				allInfo += "POPUP_END_SERVER ";
			
			if (IsGameState(GS_POPUP_MGS_BOOSTER)) 
				allInfo += "POPUP_MGS_BOOSTER ";
			if (IsGameState(GS_POPUP_MGS_MENU)) 
				allInfo += "POPUP_MGS_MENU ";
			if (IsGameState(GS_POPUP_MGS_MESSAGE)) 
				allInfo += "POPUP_MGS_MESSAGE ";
			if (IsGameState(GS_POPUP_MGS_SUMMARY)) 
				allInfo += "POPUP_MGS_SUMMARY ";
			
			if (IsGameState(GS_POPUP_WCS_BOOSTER)) 
				allInfo += "POPUP_WCS_BOOSTER ";
			if (IsGameState(GS_POPUP_WCS_EULA)) 
				allInfo += "POPUP_WCS_EULA ";
			if (IsGameState(GS_POPUP_WCS_PRIVACY)) 
				allInfo += "POPUP_WCS_PRIVACY ";
			
			if (IsGameState(GS_POPUP_WCS_RESET)) 
				allInfo += "POPUP_WCS_RESET ";
			if (IsGameState(GS_POPUP_WORLD_BUY)) 
				allInfo += "POPUP_WORLD_BUY ";
			
			if (IsGameState(GS_POPUP_WORLD_SIZE)) 
				allInfo += "GS_POPUP_WORLD_SIZE ";
			if (IsGameState(GS_WAIT_FOR_SERVER)) 
				allInfo += "WAIT_FOR_SERVER ";
			if (IsGameState(GS_POPUP_MGS_REVIEW)) 
				allInfo += "POPUP_MGS_REVIEW ";
		}
		
		if (IsGameState(GS_TUTORIAL)) 
			allInfo += "TUTORIAL ";
		
		Utils.LogWarning(allInfo);
	}
	
	/// <summary>
	/// Handler for the exit alert. "OK" in any case quits and then kills the process, and any other
	/// button only unsubscribes. Both branches unsubscribe because each back press on the welcome
	/// menu subscribes again.
	/// </summary>
	void onEtceteraExitOkCancelPressed(string msg)
	{
		if (msg.ToLowerInvariant() == "ok")
		{
			Utils.LogWarning("Main:Exit App OK");
			StopAllCoroutines ();
			Application.Quit();
			FlurryAndroid.onEndSession();
			
			EtceteraAndroidManager.alertButtonClickedEvent				-= onEtceteraExitOkCancelPressed;
			System.Diagnostics.Process.GetCurrentProcess().Kill(); 
		}
		else
		{
			EtceteraAndroidManager.alertButtonClickedEvent				-= onEtceteraExitOkCancelPressed;
		}
	}
	
	/// <summary>
	/// On Android, maps the back key to the current screen. On the welcome menu it closes options,
	/// booster or credits, or asks to exit. In play it toggles the game menu popup or closes the
	/// booster. In the world and level menus it goes one screen back or closes the buy popup.
	/// </summary>
	void CheckExitAndroidAppCondition()
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			bool IsButtonClickProccessedOnce = true;
			//back key handling
			if (Input.GetKeyDown(KeyCode.Escape)) 
			{
				if (IsGameState(GS_MENU_WELCOME))
				{
					if (!IsGameState(GS_POPUP_WCS_OPTIONS) && 
					    !IsGameState(GS_POPUP_WCS_BOOSTER) &&
					    !IsOnCredit)
					{
						Utils.LogWarning("Main.CheckAndroidBackButton Exit");
						
						EtceteraAndroidManager.alertButtonClickedEvent += onEtceteraExitOkCancelPressed;
						EtceteraAndroid.showAlert("Warning", "Do you want to exit game?", "OK", "Cancel");
					}
					else if (IsOnCredit)
					{
						if (MainMenu.inst != null)
						{
							Utils.LogWarning("Main.CheckAndroidBackButton : GS_POPUP_WCS_OPTIONS");
							MainMenu.inst.GoBackToOptionMenu();
						}
					}
					else if (IsGameState(GS_POPUP_WCS_OPTIONS))
					{
						Utils.LogWarning("Main.CheckAndroidBackButton : GS_POPUP_WCS_OPTIONS");
						gameState									&= ~GS_POPUP_WCS_OPTIONS;
					}
					else if (IsGameState(GS_POPUP_WCS_BOOSTER))
					{
						Utils.LogWarning("PopupManager.CheckAndroidBackButton :Main.GS_POPUP_WCS_BOOSTER");
						gameState 										&= ~GS_POPUP_WCS_BOOSTER;
					}
				}
				else if (IsGameState(GS_GAMESCREEN))
				{
					if (!IsGameState(GS_TUTORIAL))
					{
						Utils.LogWarning("Main.CheckAndroidBackButton !IsGameState(GS_TUTORIAL)");
						// The game menu opens only when no summary, booster, review or menu popup
						// is showing.
						if (!IsGameState(GS_POPUP_MGS_SUMMARY) && 
						    !IsGameState(GS_POPUP_MGS_BOOSTER) &&
						    !IsGameState(GS_POPUP_MGS_REVIEW) &&
						    !IsGameState(GS_POPUP_MGS_MENU) &&
						    !IsGameState(GS_POPUP_MGS_SUMMARY) &&
						    !IsGameState(GS_TUTORIAL))
						{
							if (IsButtonClickProccessedOnce)
							{
								Utils.LogWarning("Main.CheckAndroidBackButton Spawn:Main.GS_POPUP_MGS_MENU");
								gameState 										|= GS_POPUP_MGS_MENU;
								IsButtonClickProccessedOnce						= false;
							}
						}
						else if (IsGameState(GS_POPUP_MGS_MENU) && !IsGameState(GS_TUTORIAL))
						{
							Utils.LogWarning("Main.CheckAndroidBackButton DeSpawn:Main.GS_POPUP_MGS_MENU");
							gameState 										&= ~GS_POPUP_MGS_MENU;
						}
						else if (IsGameState(GS_POPUP_MGS_BOOSTER))
						{
							Utils.LogWarning("PopupManager.CheckAndroidBackButton :Main.GS_POPUP_MGS_BOOSTER");
							gameState 										&= ~GS_POPUP_MGS_BOOSTER;
						}
					}
				}
				else
				{
					if ((IsGameState(GS_MENU_WORLD_SPEED) || IsGameState(GS_MENU_WORLD_STORY)) && 
					    !IsGameState(GS_POPUP_WORLD_BUY))
					{
						if (MainMenu.inst != null)
						{
							Utils.LogWarning("Main.CheckAndroidBackButton DeSpawn:Main.GS_MENU_WORLD_SPEED||GS_MENU_WORLD_STORY");
							MainMenu.inst.GoToWelcomeMenu();
						}
					}
					else if ((IsGameState(GS_MENU_WORLD_STORY) || IsGameState(GS_MENU_WORLD)) && IsGameState(GS_POPUP_WORLD_BUY))
					{
						Utils.LogWarning("PopupManager.CheckAndroidBackButton :Main. ");
						gameState 									&= ~GS_POPUP_WORLD_BUY;
					}
					else if (IsGameState(GS_MENU_LEVEL))
					{
						if (MainMenu.inst != null)
						{
							Utils.LogWarning("Main.CheckAndroidBackButton Despawn:GS_MENU_LEVEL");
							MainMenu.inst.GotoWorldMenu();
						}
					}
				}
			}
			else if  (Input.GetKeyUp(KeyCode.Escape)) 
			{
				IsButtonClickProccessedOnce 						= false;
			}
		}
	}
}
