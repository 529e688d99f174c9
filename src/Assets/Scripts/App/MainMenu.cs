/*
 * Runs the game's front-end menus as one persistent singleton: a welcome screen, a credits roll, a
 * carousel of three planets for choosing a world, and a paged grid of level buttons, along with
 * Google Play inventory and purchase handling for paid worlds. Bit flags in main.gameState say
 * which screen is live, and Update dispatches on them to the scroll, drag, snap and bounce logic
 * and to ProcessInput, which turns taps into state changes. Each screen is built by a coroutine
 * that loads an asset bundle, waits for it and then for the asset, and instantiates it. Its
 * Despawn counterpart destroys those objects, nulls the cached references and unloads unused
 * assets. The world and level screens share the same drag and page fields, and each move between
 * them despawns one screen before spawning the other.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JalmeVia.SerializableData;

public class MainMenu : MonoBehaviour {
	
    /// <summary>
    /// Level buttons per page. The grid in SpawnLevelAsync wraps every 4 columns, so a page holds 5
    /// rows. This value is also the stride that turns page and slot into a level index (page * 20 +
    /// slot).
    /// </summary>
    private const int MAX_LEVEL_BUTTONS_PER_PAGE = 20;
    /// <summary>
    /// Grey tint with 75% alpha that UpdateWorldLockState applies to the planets of locked worlds.
    /// </summary>
    private readonly Color LOCKED_PLANET_COLOR = new Color(0.75f, 0.75f, 0.75f, 0.75f);

	/// <summary>
	/// Set in Awake, so the instance that woke most recently is the one stored here.
	/// </summary>
	public static MainMenu inst = null;
	
	public GUISkin menuSkin;
    public tk2dSprite spaceBackgroundSprite;
    /// <summary>
    /// startColor, targetColor, t and timeScale drive the background tint tween in Update. t runs
    /// from 0 to 1 at timeScale per second while the sprite colour is lerped between the two
    /// colours. Show, Hide, RandColor and SpawnLevelAsync each rewrite these fields together.
    /// </summary>
    private Color startColor;
    private Color targetColor;
	private float t;
	private float timeScale;

    private Main main;

    /// <summary>
    /// Vertical offsets computed once in Start and added to the positions of spawned elements. They
    /// are not recomputed if the screen size changes later.
    /// </summary>
    private float adjustY;
    private float bgAdjustY;
	
    private Transform textComponents;
    private Transform worldNodeComponents;
    private Transform worldUnlimitedNodeComponents;
    private Transform worldUnlimitedLockedNodeComponents;
	private Button buttonBack;
	private Text textWorldName;
	private Sprite spriteComp;
    private Text textUserTotalStars;
    private Text textGridSize;

	private Text textStoryUserStars;
	private Text textStoryPlanetStars;
    private Text textStoryUnlimitedCount;

	private Text textSpeedBestSolved;
	private Text textSpeedBestScore;
	
    /// <summary>
    /// Full-screen drag surface, taken from whichever background is live (the space background or
    /// the level background). It is null while no draggable screen is spawned.
    /// </summary>
    private DragItem screenDragInput;
    /// <summary>
    /// dragOffset is the current finger displacement added on top of an anchor. startOffset is the
    /// displacement already present when the press began or when the page last switched, so items
    /// keep their place when their anchor jumps.
    /// </summary>
    private Vector3 dragOffset = Vector3.zero;
    private Vector3 startOffset;
	/// <summary>
	/// Z depth shared by planets, level buttons and page buttons, copied from the left-most planet
	/// slot prefab.
	/// </summary>
	private float starPosZ;
	
    /// <summary>
    /// Indexes into Background.inst.planetsPrefab, which must therefore hold five slot positions
    /// ordered from left to right.
    /// </summary>
    private enum WORLD_POS {
        LEFT_MOST = 0,
        LEFT,
        CENTER,
        RIGHT,
        RIGHT_MOST
    }

    /// <summary>
    /// Three planet objects reused as a ring. crrntPlanet is the centred one, (crrntPlanet + 1) % 3
    /// is its right neighbour and (crrntPlanet + 2) % 3 its left neighbour. planetsAnchor holds
    /// each planet's rest position.
    /// </summary>
    private ClickItem[] planets = new ClickItem[3];
    private Vector3[] planetsAnchor = new Vector3[3];
    /// <summary>
    /// Cache of loaded planet animation libraries keyed by asset name. A null value means a load
    /// for that key is still in flight.
    /// </summary>
    private Dictionary<string, tk2dSpriteAnimation> planetsAnim = new Dictionary<string, tk2dSpriteAnimation>();
    /// <summary>
    /// For each planet slot, the animation asset requested most recently. A slower, earlier load
    /// for the same slot is dropped when it no longer matches this name.
    /// </summary>
    private string[] planetsAnimName = new string[3];
	/// <summary>
	/// anchorDistX is how far the dragged content sits from its anchor. dragBounceTime runs from 0
	/// to 1 while that gap eases back to zero, and taps are accepted only once it passes 0.5.
	/// </summary>
	private float anchorDistX;
    private float dragBounceTime = 1f;
	
    /// <summary>
    /// One page indicator per world on the world screen, or per level page on the level screen.
    /// crrntPage is the highlighted indicator and equals worldId while the world screen is up.
    /// </summary>
    private ClickItem[] pageButtons;
    private int crrntPage;

    /// <summary>
    /// pageDistX is the distance between neighbouring pages. pageSnapThreshold is always 40% of it,
    /// and a page flips once the content is dragged half that threshold off centre.
    /// </summary>
    private float pageDistX;
    private float pageSnapThreshold;

	/// <summary>
	/// Guards the purchase event subscriptions so each is added at most once and removed at most
	/// once.
	/// </summary>
	private bool storeKitActive;
    private int crrntPlanet;

    private GameObject worldScreenGroup;
    private Transform spaceBackground;

    /// <summary>
    /// Number of level pages, the ceiling of levelCount / 20. For example, 45 levels give 3 pages.
    /// </summary>
    private int levelPageCount;

    /// <summary>
    /// Indexed as [page, slot]. Slots past the last level on the final page stay null.
    /// </summary>
    private Button[,] levelButtons;
    private GameObject levelButtonsGroup;
    private Vector3 levelButtonsAnchorPos;
    private Transform levelBackground;
    private GameObject levelScreenGroup;
    /// <summary>
    /// True while any level button on the current page is held, so a drag that starts on a button
    /// can release that button.
    /// </summary>
    private bool levelButtonPressed;

    private float levelTransitionTimer;
	
	private Transform welcomeScreen;
	private Button buttonStoryMode;
	private Button buttonSpeedMode;
	private Button buttonOptions;
	private Button buttonShop;
	public Switch buttonGameCenter;
	public Switch buttonFacebook;
	public Switch buttonTwitter;
	private Switch switchSound;
    /// <summary>
    /// Seconds until the title shine plays again. It is reset to a random 3 to 5 seconds each time
    /// the shine plays.
    /// </summary>
    private float titleAnimTimer = 10f;

    private tk2dAnimatedSprite titleAnimSprite;

	
    private Transform optionsScreen;
	private Button buttonOptionBack;
	private Button buttonOptionMoreGames;
	private Button buttonOptionRestore;
	private Button buttonOptionReset;
	private Button buttonOptionCredits;
	private Button buttonOptionFacebook;
	
    /// <summary>
    /// Vertical texture scroll of the background, kept in [0, 1).
    /// </summary>
    private float menuTexAnimY;
	
	private Transform credits;
	private Transform creditsButtons;
	private Transform creditTarget;
	/// <summary>
	/// Credits scroll state. creditVeloY eases toward creditTargetVeloY for the automatic scroll,
	/// and dragVelo carries finger momentum after release.
	/// </summary>
	private float creditVeloY;
	private float creditTargetVeloY;
    private float dragVelo;
    private float dragTargetVelo;
	private Button buttonEULA;
	private Button buttonPrivacy;
    private ClickItem creditLogo;
	
	private void Awake() {
		inst = this;
		// Keeps the menu object and its state alive across scene loads.
		DontDestroyOnLoad(gameObject);
	}
	
	// Use this for initialization
	void Start () {
        // Screen.height / 2 is integer division, so an odd height rounds down. For example,
        // APP_SCALE 1 and height 960 give adjustY = -500 + 480 = -20.
        adjustY = -500 * Main.APP_SCALE + Screen.height / 2;
        bgAdjustY = Screen.height - 1136 * Main.APP_SCALE / 2;

        main = Main.inst;

        // The welcome screen is built asynchronously, so its fields stay null for a few frames.
        // Update checks welcomeScreen before it takes input.
        StartCoroutine(SpawnWelcomeScreen());
	}

    private IEnumerator SpawnWelcomeScreen() {
        string bundleName = "WelcomeScreen";

        // isLoadingScreenShown is passed inverted to the bundle load. The loader already on screen
        // is hidden only once the asset is ready, so it covers the whole load.
        bool isLoadingScreenShown = Loader.inst != null && Loader.inst.visible;

        AssetBundleManager.inst.LoadAssetBundleAsync(bundleName, !isLoadingScreenShown);
        // Every bundle load in this class follows this pattern: start the bundle load, poll once
        // per frame until it is loaded, request the named asset, poll again until it is ready,
        // then instantiate.
        while (!AssetBundleManager.inst.IsAssetBundleLoaded(bundleName)) {
            yield return 0;
        }

        string assetName = bundleName;
        AssetBundleManager.inst.RequestAssetAsync(bundleName, assetName);
        while (!AssetBundleManager.inst.IsRequestedAssetReady(bundleName, assetName)) {
            yield return 0;
        }

        if (isLoadingScreenShown) {
            Loader.inst.Hide();
        }

        // Parented to the camera so it follows it. x is scaled, and y is placed from the screen
        // height and APP_SCALE, then shifted by the camera's y.
        welcomeScreen = AssetBundleManager.inst.Instantiate(bundleName, assetName);
        Vector3 pos = welcomeScreen.position;
        pos.x *= Main.APP_SCALE;
        pos.y = Screen.height - 1136 * Main.APP_SCALE / 2;
        pos.y += Main.inst.camera.transform.position.y;
        welcomeScreen.parent = Main.inst.camera.transform;
        welcomeScreen.position = pos;
        welcomeScreen.localScale *= Main.APP_SCALE;

        Transform socialGraphNode = welcomeScreen.FindChild("SocialGraphNode");

        Vector3 nodePos = socialGraphNode.position;
        // The social button row is pinned 60 scaled units above the camera's y, whatever position
        // the prefab gave it.
        nodePos.y = 60f * Main.APP_SCALE;
        nodePos.y += Main.inst.camera.transform.position.y;
        socialGraphNode.position = nodePos;

        buttonStoryMode = welcomeScreen.FindChild("ButtonPlay").gameObject.GetComponent<Button>();
        buttonSpeedMode = welcomeScreen.FindChild("ButtonSpeed").gameObject.GetComponent<Button>();
        buttonOptions = welcomeScreen.FindChild("ButtonOptions").gameObject.GetComponent<Button>();
        buttonShop = welcomeScreen.FindChild("ButtonShop").gameObject.GetComponent<Button>();
        switchSound = welcomeScreen.FindChild("SwitchSound").gameObject.GetComponent<Switch>();
        switchSound.Init();
        switchSound.isOn = main.userInfo.soundEnabled;

        //Disable Game Center and Facebook
        buttonGameCenter = welcomeScreen.FindChild("SocialGraphNode").FindChild("ButtonGameCenter").gameObject.GetComponent<Switch>();
        // Each social switch is initialised and given its on state, then its object is deactivated
        // and its component disabled, so none of them is shown. Update also disables the Game
        // Center switch again on every frame where it is enabled.
        buttonGameCenter.Init();
        buttonGameCenter.isOn = PPLGameCenterManager.inst.IsPlayerAuthenticated();
        GameObject hideGameCenter = welcomeScreen.FindChild("SocialGraphNode").FindChild("ButtonGameCenter").gameObject;
        hideGameCenter.active = false;
        buttonGameCenter.enabled = false;

        buttonFacebook = welcomeScreen.FindChild("SocialGraphNode").FindChild("ButtonFacebook").gameObject.GetComponent<Switch>();
        buttonFacebook.Init();
        buttonTwitter = welcomeScreen.FindChild("SocialGraphNode").FindChild("ButtonTwitter").gameObject.GetComponent<Switch>();

        GameObject hidebuttonFacebook = welcomeScreen.FindChild("SocialGraphNode").FindChild("ButtonFacebook").gameObject;
        GameObject hidebuttonTwitter = welcomeScreen.FindChild("SocialGraphNode").FindChild("ButtonTwitter").gameObject;
        hidebuttonFacebook.active = false;
        buttonFacebook.enabled = false;
        hidebuttonTwitter.active = false;
        buttonTwitter.enabled = false;


        buttonFacebook.isOn = FacebookAndroid.isSessionValid();
        buttonTwitter.Init();
        buttonTwitter.isOn = TwitterAndroid.isLoggedIn();

        titleAnimSprite = welcomeScreen.FindChild("TitleReflectAnim").gameObject.GetComponent<tk2dAnimatedSprite>();
        // The first shine plays after a random 3 to 5 seconds.
        titleAnimTimer = Random.Range(3f, 5f);


        // Players who already own unlimited hints never see the shop button.
        if (main.userInfo.hintCount == UserInfo.UNLIMITED_HINT) {
            onUnlimitHintPurchased();
        }
    }
	
    /// <summary>
    /// Called when the unlimited hint purchase completes. The null check makes repeat calls, and
    /// calls made before the welcome screen exists, do nothing.
    /// </summary>
    public void onUnlimitHintPurchased() {
        if (buttonShop != null) {
            Destroy(buttonShop.gameObject);
            buttonShop = null;
        }
    }

    /// <summary>
    /// Every reference into the destroyed screen is nulled so the null checks in Update,
    /// ProcessInput and onUnlimitHintPurchased treat it as gone. Memory is then released.
    /// </summary>
    private void DespawnWelcomeScreen() {
        AssetBundleManager.inst.Destroy(welcomeScreen);
        welcomeScreen = null;
        buttonStoryMode = null;
        buttonSpeedMode = null;
        buttonOptions = null;
        buttonShop = null;
        switchSound = null;
        buttonGameCenter = null;
        buttonFacebook = null;
        buttonTwitter = null;
        titleAnimSprite = null;

        Utils.GCCollect();
        Resources.UnloadUnusedAssets();
    }

    #region StoreKit
    /// <summary>
    /// Queries Google Play for every product this menu knows: the configured products plus one
    /// product per world from index 1 up, all lower-cased. World 0 has no product, hence worldCount
    /// - 1. The result arrives in queryInventorySucceededEvent or queryInventoryFailedEvent.
    /// </summary>
    public void InitAndroidStoreKit() {
        if (Application.platform != RuntimePlatform.Android)
            return;
        Utils.LogWarning("=========================");
        Utils.LogWarning("MainMenu : InitAndroidStoreKit");
        Utils.LogWarning("=========================");

        //initial Step put All Purchase Product in Query List 

        string[] productIdentifiersAll = new string[GameConfigManager.productIdentifiers.Length + (WorldDataManager.worldCount-1) ];
        int index = 0;

        Utils.LogWarning("MainMenu.InitAndroidStoreKit productIdentifiers:" + productIdentifiersAll.Length);
        Utils.LogWarning("MainMenu.InitAndroidStoreKit WorldDataManager.worldCount:" + WorldDataManager.worldCount);
        Utils.LogWarning("MainMenu.InitAndroidStoreKit GameConfigManager.productIdentifiers.Length:" + GameConfigManager.productIdentifiers.Length);

        // The array holds the configured products plus every world after the first. For example, 3
        // products and 5 worlds give 3 + 4 = 7 ids.
        for (int j = 0; j < GameConfigManager.productIdentifiers.Length; j++)
        {
            productIdentifiersAll[index++] = GameConfigManager.productIdentifiers[j].ToString().ToLowerInvariant();
        }
        for (int i = 1; i < WorldDataManager.worldCount; i++) {
            productIdentifiersAll[index++] = WorldDataManager.WorldData(i).productId.ToString().ToLowerInvariant();
        }        
        // The handlers are added for each query, and the success handler removes both when it
        // finishes.
        GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
        GoogleIAB.queryInventory(productIdentifiersAll);

    }
    /// <summary>
    /// Subscribes to purchase results only once. Without the storeKitActive check a second
    /// subscription would run onStoreKitPurchaseSuccessful twice for one purchase.
    /// </summary>
    private void ActivateAndroidWorldStore()
    {
        Utils.LogWarning("==========================");
        Utils.LogWarning("ActivateAndroidWorldStore");
        Utils.LogWarning("==========================");
        if (!storeKitActive) {
            GoogleIABManager.purchaseSucceededEvent += onStoreKitPurchaseSuccessful;
            GoogleIABManager.purchaseFailedEvent += onStoreKitPurchaseFailed;
            storeKitActive = true;
        }
    }
    /// <summary>
    /// Reverse of ActivateAndroidWorldStore, called when the world screen is despawned. It does
    /// nothing when not subscribed.
    /// </summary>
    private void DeactivateWorldStoreKit()
    {
        Utils.LogWarning("=======================");
        Utils.LogWarning("DeactivateWorldStoreKit");
        Utils.LogWarning("=======================");
        if (storeKitActive) {
            GoogleIABManager.purchaseSucceededEvent -= onStoreKitPurchaseSuccessful;
            GoogleIABManager.purchaseFailedEvent -= onStoreKitPurchaseFailed;
            storeKitActive = false;
        }
    }

    public void onStoreKitRestoreTransactionsFailed(string msg)
    {
        Utils.LogError("StoreKitManager.restoreTransactionsFailed:" + msg);
        PopupManager.inst.EndServerCommunication();
    }


    /// <summary>
    /// Restores owned items. Purchases are sorted by product id, and each one in the Purchased
    /// state is handled by type. A world or the test product is replayed through
    /// onStoreKitPurchaseSuccessful to unlock it, a hint pack is consumed, and anything else is
    /// ignored. The method then ends the waiting indicator and unsubscribes.
    /// </summary>
    private void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        Utils.LogWarning("MainMenu GooglePlay.productListReceived total products: " + purchases.Count);

        // lets look at those purchases!
        purchases.Sort(delegate(GooglePurchase p1, GooglePurchase p2) {
            return p1.productId.CompareTo(p2.productId);
        });
        for (int j = 0; j < purchases.Count; j++)
        {
            if (purchases[j].purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
            {
                Utils.LogWarning("MainMenu GooglePlay.productListReceived purchases[" + j + "].ProductId : " + purchases[j].productId);
                // The purchase token is logged only as present or absent.
                Utils.LogWarning("MainMenu GooglePlay.productListReceived purchases[" + j + "].purchaseToken : " + (string.IsNullOrEmpty(purchases[j].purchaseToken) ? "none" : "hidden"));
                Utils.LogWarning("MainMenu GooglePlay.productListReceived purchases[" + j + "].purchaseState : " + purchases[j].purchaseState);

                
					// Matching uses a substring of the lower-cased id, so any id containing the
					// world prefix counts here. The exact world is found later by comparing full
					// ids.
					if ((purchases[j].productId.ToLowerInvariant().Contains("ppl.unity.lostcubes.world"))||
					    (purchases[j].productId.ToLowerInvariant().Contains("android.test.purchased")))
                    {
					Utils.LogWarning("MainMenu GooglePlay.productListReceived Restore : " + purchases[j].productId);

	                    onStoreKitPurchaseSuccessful(purchases[j]);
	                }else if((purchases[j].productId.ToLowerInvariant().Contains("ppl.unity.lostcubes.hintpack")))
                    {
					Utils.LogWarning("MainMenu GooglePlay.productListReceived Need To Consume : " + purchases[j].productId);

						// Hint packs are consumable products, and consuming one lets the same pack
						// be bought again.
						GoogleIAB.consumeProduct(purchases[j].productId);

					Utils.LogWarning("MainMenu GooglePlay.productListReceived Consume : " + purchases[j].productId);

					}
                
            }
        }

        PopupManager.inst.EndServerCommunication();
        Utils.LogWarning("MainMenu GooglePlay.queryInventorySucceededEvent : Complete");
        GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
    }
    private void queryInventoryFailedEvent(string error)
    {
        Utils.LogWarning("MainMenu:GooglePlay.queryInventorySucceededEvent : Fail : " + error);
        // Closes the waiting indicator started by the Restore button.
        PopupManager.inst.EndServerCommunication();

    }



    private void onStoreKitRestoreTransactionsFinished() {
        Utils.LogError("StoreKitManager.restoreTransactionsFinished");
        PopupManager.inst.EndServerCommunication();
    }

    /// <summary>
    /// Finds the world among index 1 and up whose product id equals the transaction's, ignoring
    /// case. It marks that world paid, logs an analytics event, unlocks and saves it, ends the
    /// waiting indicator, and clears the buy popup flag if the world menu is showing. Only the
    /// first match is handled, and if no world matches, nothing changes.
    /// </summary>
    private void onStoreKitPurchaseSuccessful(GooglePurchase transaction)
    {
        Utils.LogWarning("StoreKitManager.purchaseSuccessful:" + transaction.productId);
        Utils.LogWarning("StoreKitManager.purchaseSuccessful WorldDataManager.Count:" + WorldDataManager.worldCount);


        for (int k = 1; k < WorldDataManager.worldCount; k++)
        {
            Utils.LogWarning("MainMenu.onStoreKitManager WorldDataManager[" + k + "].productId :" + WorldDataManager.WorldData(k).productId);  
        }
        for (int i = 1; i < WorldDataManager.worldCount; i++) {

            Utils.LogWarning("StoreKitManager.purchaseSuccessful transaction.productId.ToLowerInvariant():" + transaction.productId.ToLowerInvariant());
            Utils.LogWarning("StoreKitManager.purchaseSuccessful WorldDataManager.WorldData(i).productId.ToLowerInvariant():" + WorldDataManager.WorldData(i).productId.ToLowerInvariant());


            if (transaction.productId.ToLowerInvariant() == WorldDataManager.WorldData(i).productId.ToLowerInvariant()) {
                main.userInfo.userWorldData[i].paid = true;

                Utils.LogWarning("StoreKitManager.purchaseSuccessful FoundItem:" + WorldDataManager.WorldData(i).productId.ToLowerInvariant());
                Utils.LogWarning("StoreKitManager.purchaseSuccessful FoundItem Name:" + WorldDataManager.WorldData(i).shortName.ToLowerInvariant());


                Dictionary<string, string> flurryParams = new Dictionary<string, string>();
                flurryParams["UserId"] = SystemInfo.deviceUniqueIdentifier;
                flurryParams["World"] = main.worldData.id.ToString();
                flurryParams["PurchaseId"] = transaction.productId != null ? transaction.productId : "null";
                FlurryAndroid.logEvent("WorldPurchase", flurryParams);

                Utils.LogWarning("StoreKitManager.purchaseSuccessful Found At i="+i);
                UnlockWorld(i);
                PopupManager.inst.EndServerCommunication();
                
                main.DebugReportPopupStates();
                if (main.IsGameState(Main.GS_MENU_WORLD)) {

                    Utils.LogWarning("StoreKitManager.purchaseSuccessful main.IsGameState(Main.GS_MENU_WORLD)");
                    // Clearing this single bit closes the buy popup and keeps the rest of the
                    // state.
                    main.gameState &= ~ Main.GS_POPUP_WORLD_BUY;
                    
                }
                // The Google Play test product has to be consumed after each use, or it cannot be
                // bought again.
                if (TestConstant.TestPurchaseWorldId== "android.test.purchased") {
                    Utils.LogWarning("StoreKitManager.purchaseSuccessful GoogleIAB.consumeProduct:" + TestConstant.TestPurchaseWorldId);
                    GoogleIAB.consumeProduct("android.test.purchased");
                   
                }
                break;
            }
        }
    }
	
    /// <summary>
    /// Shows the store's message in a popup, and clears the buy popup bit when the world menu is
    /// showing.
    /// </summary>
    public void onStoreKitPurchaseFailed(string msg) {
        Utils.LogWarning("MainMenu.onStoreKitPurchaseFailed ");
        Utils.LogWarning("StoreKitManager.purchaseFailed:" + msg);
        PopupManager.inst.EndServerCommunication();
        PopupManager.inst.SpawnPopupMessage(msg, true);
        if (main.IsGameState(Main.GS_MENU_WORLD)) {
            main.gameState &= ~Main.GS_POPUP_WORLD_BUY;
        }
    }

    public void onStoreKitPurchaseCancelled(string msg) {
        Utils.LogWarning("StoreKitManager.purchaseCanceled:" + msg);
        PopupManager.inst.EndServerCommunication();
        main.DebugReportPopupStates();
    }

    /// <summary>
    /// Runs after the options popup is spawned and caches its buttons for ProcessInput.
    /// ProcessInput reads a null buttonOptionBack as a popup that is not ready yet.
    /// </summary>
    public void onSpawnedPopupOptions() {
        Transform popupTrans = PopupManager.inst.GetAsyncPopupTransform();
        buttonOptionBack = popupTrans.FindChild("ButtonBack").gameObject.GetComponent<Button>();
        buttonOptionMoreGames = popupTrans.FindChild("ButtonMoreGames").gameObject.GetComponent<Button>();
        buttonOptionRestore = popupTrans.FindChild("ButtonRestore").gameObject.GetComponent<Button>();
        buttonOptionReset = popupTrans.FindChild("ButtonReset").gameObject.GetComponent<Button>();
        buttonOptionCredits = popupTrans.FindChild("ButtonCredits").gameObject.GetComponent<Button>();
        buttonOptionFacebook = popupTrans.FindChild("ButtonFacebook").gameObject.GetComponent<Button>();
        AudioManager.inst.PlayGUIEnterSfx();
    }
    #endregion

    /// <summary>
    /// Per-frame driver. It scrolls and tints the background, then dispatches on the game state:
    /// welcome (title shine and input), credits (scroll physics and input), world carousel (drag,
    /// paging, bounce) or level grid (the same drag logic without the text fades). Input is
    /// processed before any drag work, and a true return ends the frame for the world and level
    /// screens.
    /// </summary>
    void Update() {

        CheckAndroidBackButton();

        if (buttonGameCenter != null && buttonGameCenter.enabled) {
            buttonGameCenter.enabled = false;
        }

        // Until all three planets exist, everything else is skipped this frame.
        if (main.IsGameState(Main.GS_MENU_WORLD)) {
            if (planets[0] == null || planets[1] == null || planets[2] == null) {
                return;
            }
        }

		if (spaceBackgroundSprite != null) {
            // At 0.0125 per second the texture wraps about every 80 seconds. Subtracting 1 keeps
            // the leftover fraction instead of snapping to 0.
            menuTexAnimY += Time.smoothDeltaTime * 0.0125f;
            if (menuTexAnimY > 1f) {
                menuTexAnimY -= 1f;
            }
            spaceBackgroundSprite.gameObject.renderer.material.mainTextureOffset = new Vector2(0f, menuTexAnimY);

			// The tint is tweened while t is below 1. Once t passes 1 the colour snaps exactly to
			// targetColor, and only after that does RandColor pick a new target, so the background
			// keeps drifting between random tints.
			if (t < 1f) {
	            t += Time.deltaTime * timeScale;
	            spaceBackgroundSprite.color = Color.Lerp(startColor, targetColor, t);
	        } else if (spaceBackgroundSprite.color != targetColor) {
	            spaceBackgroundSprite.color = targetColor;
	            t = 1f;
	        } else {
	            RandColor();
	        }
		}

        if (main.IsGameState(Main.GS_MENU_WELCOME)) {
            if (welcomeScreen != null) {  
                // The shine timer pauses while a popup is open.
                if (!main.IsGameState(Main.GS_POPUP)) {
                    titleAnimTimer -= Time.deltaTime;
                    if (titleAnimTimer < 0) {
                        titleAnimTimer = Random.Range(3f, 5f);
                        titleAnimSprite.Play("idle");
                    }
                }
                ProcessInput();						
			} else if (credits != null) {
                // This branch is the credits screen: the welcome state with no welcome screen.
                // zeroPosY is the vertical screen centre in world space, and the roll stops when
                // its Target child reaches it.
                float zeroPosY = Screen.height * 0.5f + Main.inst.camera.transform.position.y;
                // The automatic scroll speed eases toward its target at rate 5, and finger
                // momentum decays toward 0 at rate 10.
                if (creditVeloY != creditTargetVeloY) {
                    creditVeloY = Mathf.Lerp(creditVeloY, creditTargetVeloY, Time.deltaTime * 5f);
                }

                if (dragVelo != dragTargetVelo) {
                    dragVelo = Mathf.Lerp(dragVelo, 0f, Time.deltaTime * 10f);
                }

                // While the roll is held, the automatic scroll stops and dragVelo becomes a
                // running average of drag deltas, (previous + delta) / 2. For example, deltas of
                // 10 then 20 give 5 then 12.5.
                if (screenDragInput.isClickHold) {
                    creditVeloY = creditTargetVeloY = 0f;
                    dragVelo += dragOffset.y;
                    dragVelo *= 0.5f;
                }

                // Momentum is added only after release; during a hold the raw drag delta alone
                // moves the roll. y is clamped at 0 from below.
                Vector3 pos = credits.position;
				pos.y += creditVeloY * Time.deltaTime + dragOffset.y;
                if (!screenDragInput.isClickHold) {
                    pos.y += dragVelo;
                }

                if (pos.y < 0) {
                    pos.y = 0;
                }
				credits.position = pos;

                // Once Target passes the centre, the roll is pinned so Target sits exactly at the
                // centre and every velocity is zeroed, which ends the scroll.
                if (creditTarget.position.y > zeroPosY) {
                    pos.y = zeroPosY - creditTarget.localPosition.y * credits.localScale.y;
                    dragVelo = dragTargetVelo = creditVeloY = creditTargetVeloY = dragOffset.y = 0f;
                    credits.position = pos;
                }

                // Until Target is within 10 scaled units of the centre, the target speed is 50
                // scaled units per second.
                if (creditTarget.position.y < zeroPosY - 10f * Main.APP_SCALE) {
                    creditTargetVeloY = 50f * Main.APP_SCALE;
				} else if (creditTargetVeloY > 0) {
					creditTargetVeloY = 0f;
				}
				ProcessInput();
			}
        } else if (main.IsGameState(Main.GS_MENU_WORLD)) {
            // A handled tap ends the frame's work, and without a drag surface there is nothing to
            // move.
            if (ProcessInput() || screenDragInput == null) {
                return;
            }

            // A requested one-step move to the right runs only once all three planets are visible
            // and at least 1/8 opaque, so it cannot start during the spawn fade.
            if (main.specialMoveWorldRight) {
                for (int i = 0; i < 3; i++) {
                    if (!planets[i].isVisible || planets[i].color.a < 0.125f) {
                        return;
                    }
                }

                NextWorldPageRight();
                anchorDistX = planets[crrntPlanet].transform.position.x - planetsAnchor[crrntPlanet].x;
                dragBounceTime = 0f;
                main.specialMoveWorldRight = false;
                return;
            }

            // While dragging, the planets follow anchor + startOffset + finger offset, and past
            // the first or last world the offset is halved for a rubber-band feel.
            // EvaluateWorldPos may switch the page mid-drag, which moves the anchors, so
            // anchorDistX is measured after it.
            if (screenDragInput.isDragging) {
                dragOffset.x = screenDragInput.diff.x;

                if ((worldId == 0 && planets[crrntPlanet].transform.position.x > planetsAnchor[crrntPlanet].x) || 
                    (worldId == WorldDataManager.worldCount - 1 && planets[crrntPlanet].transform.position.x < planetsAnchor[crrntPlanet].x)) {
                    dragOffset.x *= 0.5f;
                }

                for (int i = 0; i < 3; i++) {
                    planets[i].transform.position = planetsAnchor[i] + startOffset + dragOffset;
                }

                EvaluateWorldPos();
                anchorDistX = planets[crrntPlanet].transform.position.x - planetsAnchor[crrntPlanet].x;
                dragBounceTime = 0f;
                
            } else if (anchorDistX != 0f && !screenDragInput.isClickHold) {
                // After release the planets bounce back to their anchors over 0.5 s, since
                // dragBounceTime rises at 2 per second. The old text fade is sped up on the first
                // bounce frame, and after 0.125 s the texts are refreshed for the new world and
                // faded in.
                if (dragBounceTime < 1f) {
                    if (dragBounceTime == 0f) {
						FastenFadeOutTextComponent();
					}
                    dragBounceTime += Time.deltaTime * 2f;
					if (dragBounceTime > 0.25f && !textWorldName.isVisible) {
						UpdateTextComponents();
						FadeInTextComponents();
					}
                    if (dragBounceTime >= 1f) {
                        dragBounceTime = 1f;
                    }
                    // Lerping the already shrunk value with a growing factor compounds. For
                    // example, factors 0.1 then 0.2 leave 90% and then 72% of the gap, and a
                    // factor of 1 leaves exactly 0.
                    anchorDistX = Mathf.Lerp(anchorDistX, 0f, dragBounceTime);
                } else {
                    anchorDistX = 0f;
                }

                dragOffset.x = anchorDistX;
                for (int i = 0; i < 3; i++) {
                    planets[i].transform.position = planetsAnchor[i] + dragOffset;
                }
            }

        } else if (main.IsGameState(Main.GS_MENU_LEVEL)) {
            // Same drag, rubber band and bounce as the world screen, applied to the single level
            // button group and its anchor, with no text changes.
            if (ProcessInput() || screenDragInput == null) {
                return;
            }

            if (screenDragInput.isDragging) {
                dragOffset.x = screenDragInput.diff.x;

                if ((crrntPage == 0 && levelButtonsGroup.transform.position.x > levelButtonsAnchorPos.x) ||
                   (crrntPage == levelPageCount - 1 && levelButtonsGroup.transform.position.x < levelButtonsAnchorPos.x)) {
                    dragOffset.x *= 0.5f;
                }

                levelButtonsGroup.transform.position = levelButtonsAnchorPos + startOffset + dragOffset;

                EvaluateLevelButtonsPos();
                anchorDistX = levelButtonsGroup.transform.position.x - levelButtonsAnchorPos.x;
                dragBounceTime = 0f;
            } else if (anchorDistX != 0f && !screenDragInput.isClickHold) {
                if (dragBounceTime < 1f) {
                    dragBounceTime += Time.deltaTime * 2f;

                    if (dragBounceTime > 1f) {
                        dragBounceTime = 1f;
                    }
                    anchorDistX = Mathf.Lerp(anchorDistX, 0f, dragBounceTime);
                } else {
                    anchorDistX = 0f;
                }

                dragOffset.x = anchorDistX;
                levelButtonsGroup.transform.position = levelButtonsAnchorPos + dragOffset;
            }
        }
    }

    /// <summary>
    /// Picks the next background tint. Each channel is an integer in [128, 255) divided by 255, so
    /// roughly 0.50 to 0.996, with alpha 1. timeScale 1/3 makes the tween last 3 seconds, starting
    /// from the previous target.
    /// </summary>
    private void RandColor() {
        startColor = targetColor;

        targetColor = new Color(Random.Range(128, 255) / 255f, Random.Range(128, 255) / 255f, Random.Range(128, 255) / 255f);

        t = 0f;
        timeScale = 1f / 3f;
    }
	
	/// <summary>
	/// Scales the menu's parent, activates the menu and moves it to the camera's height. It then
	/// fades the background from its current colour to full alpha over 0.25 s (timeScale 4).
	/// </summary>
	public void Show () {
        transform.parent.localScale = new Vector3(Main.APP_SCALE, Main.APP_SCALE, 1f);
		gameObject.active = true;
        Vector3 pos = gameObject.transform.position;
        pos.y = Main.inst.camera.camera.transform.position.y;
		gameObject.transform.position = pos;
		startColor = targetColor = spaceBackgroundSprite.color;
		targetColor.a = 1f;
		t = 0f;
		timeScale = 4f;
	}
	
	/// <summary>
	/// Sets the background to alpha 0 at once and marks the tween finished with t = 1. duration
	/// only sets timeScale.
	/// </summary>
	public void Hide (float duration = 0.25f) {
		startColor = targetColor = spaceBackgroundSprite.color;
		targetColor.a = 0f;
		t = 0f;
		timeScale = 1f / duration;
        spaceBackgroundSprite.color = targetColor;
        t = 1f;
	}

    /// <summary>
    /// True when the tween target is fully opaque, which holds after Show or RandColor; false after
    /// Hide.
    /// </summary>
    public bool isVisible {
        get { return targetColor.a == 1f; }
    }

    /// <summary>
    /// Current world index, stored per mode in userInfo: the story id in story states and on the
    /// level screen, the speed id in speed states, and a general id otherwise. The setter writes
    /// "WORLD" + (value + 1), so 2 becomes "WORLD3". It then reloads main.worldData through the
    /// matching Int property, so setting this also switches the world data.
    /// </summary>
    public int worldId {
        get {
            if (main.IsGameState(Main.GS_STORY_MASK) || main.IsGameState(Main.GS_MENU_LEVEL)) {
                return main.userInfo.storyWorldIdInt;
			} else if (main.IsGameState(Main.GS_SPEED_MASK)) {
                return main.userInfo.speedWorldIdInt;
            }
            return main.userInfo.worldIdInt;
        }
        set {
            if (main.IsGameState(Main.GS_STORY_MASK) || main.IsGameState(Main.GS_MENU_LEVEL)) {
                main.userInfo.storyWorldId = "WORLD" + (value + 1);
                main.worldData = WorldDataManager.WorldData(main.userInfo.storyWorldIdInt);
            } else if (main.IsGameState(Main.GS_SPEED_MASK)) {
                main.userInfo.speedWorldId = "WORLD" + (value + 1);
                main.worldData = WorldDataManager.WorldData(main.userInfo.speedWorldIdInt);
            } else {
                main.userInfo.worldId = "WORLD" + (value + 1);
                main.worldData = WorldDataManager.WorldData(main.userInfo.worldIdInt);
            }
        }
    }

	/// <summary>
	/// Creates the back button only once. It is parented to the camera, offset 20 scaled units
	/// right and up from the prefab's scaled position, and starts transparent before fading in over
	/// 0.5 s.
	/// </summary>
	private void SpawnBackButton() {
		if (buttonBack == null) {
            Vector3 pos = Background.inst.backButtonPrefab.position * Main.APP_SCALE;
            pos.x += 20 * Main.APP_SCALE;
            pos.y += Main.inst.camera.transform.position.y + 20 * Main.APP_SCALE;
            pos.z = Background.inst.backButtonPrefab.position.z;
			buttonBack = ((Transform)Instantiate(Background.inst.backButtonPrefab, pos, Quaternion.identity)).gameObject.GetComponent<Button>();
			buttonBack.Init();
			buttonBack.transform.parent = Main.inst.camera.transform;
			buttonBack.transform.localScale = new Vector3(Main.APP_SCALE, Main.APP_SCALE, 1f);
            buttonBack.color = new Color(1f, 1f, 1f, 0f);
            buttonBack.FadeIn(0.5f);
		}
	}

    /// <summary>
    /// Builds the back button and the info texts for the current world. The texts are built only
    /// when none exist, so a change of mode, such as world to level, needs DespawnSharedElements
    /// first. The prefab is chosen from the game state at build time.
    /// </summary>
    private void SpawnSharedElements() {
		main.worldData = WorldDataManager.WorldData(worldId);
		SpawnBackButton();
		
		if (textComponents == null) {
            // The speed world menu gets the speed prefab, the level screen gets the level prefab,
            // and anything else gets the story world prefab.
            Transform componentPrefab = main.IsGameState(Main.GS_MENU_WORLD_SPEED) ? 
                Background.inst.speedModeTextPrefab : (main.IsGameState(Main.GS_MENU_LEVEL) ?
                Background.inst.storyModeLevelTextPrefab : Background.inst.storyModeWorldTextPrefab);
            Vector3 pos = componentPrefab.position * Main.APP_SCALE;
            pos.y += Main.inst.camera.transform.position.y + adjustY;
            pos.z = componentPrefab.position.z;
            textComponents = Instantiate(componentPrefab, pos, Quaternion.identity) as Transform;
			textComponents.transform.localScale = new Vector3(Main.APP_SCALE, Main.APP_SCALE, 1f);

            textWorldName = textComponents.FindChild("TextTitle").gameObject.GetComponent<Text>();
			textWorldName.Init();
			
			if (main.IsGameState(Main.GS_MENU_WORLD_STORY) || main.IsGameState(Main.GS_MENU_LEVEL)) {
                textStoryUserStars = textComponents.FindChild("TextUserStars").gameObject.GetComponent<Text>();
				textStoryUserStars.Init();

                textStoryPlanetStars = textComponents.FindChild("TextPlanetStars").gameObject.GetComponent<Text>();
				textStoryPlanetStars.Init();

				spriteComp = textComponents.FindChild("SpriteStar").gameObject.GetComponent<Sprite>();
			} else {
                textSpeedBestSolved = textComponents.FindChild("TextBestSolved").gameObject.GetComponent<Text>();
				textSpeedBestSolved.Init();
                textSpeedBestScore = textComponents.FindChild("TextBestScore").gameObject.GetComponent<Text>();
				textSpeedBestScore.Init();

				spriteComp = textComponents.FindChild("SpriteChecked").gameObject.GetComponent<Sprite>();
			}
			spriteComp.Init();

            // World menus add the total stars, the grid size and the three world node groups.
            if (main.IsGameState(Main.GS_MENU_WORLD)) {
                worldUnlimitedNodeComponents = textComponents.FindChild("WorldNodeUnlimited");
                worldUnlimitedLockedNodeComponents = textComponents.FindChild("WorldNodeUnlimitedLocked");

                if (main.IsGameState(Main.GS_MENU_WORLD_STORY)) {
                    // In story world menus the star sprite is handled as the world node group, so
                    // spriteComp is cleared to keep it out of the single-sprite fades.
                    worldNodeComponents = textComponents.FindChild("SpriteStar");
                    spriteComp = null;

                    textStoryUnlimitedCount = worldUnlimitedNodeComponents.FindChild("TextUnlimitedCount").gameObject.GetComponent<Text>();
                    textStoryUnlimitedCount.Init();
                }

                textUserTotalStars = textComponents.FindChild("TextUserTotalStars").gameObject.GetComponent<Text>();
                textUserTotalStars.Init();
                // For example, 42 stars show as 0042.
                textUserTotalStars.text = main.userInfo.AllPlanetsUserStars().ToString("0000");

                textGridSize = textComponents.FindChild("TextGridSize").gameObject.GetComponent<Text>();
                textGridSize.Init();

                // A normal world hides both unlimited nodes. An unlimited world hides the star
                // node and whichever of the unlocked or locked nodes does not apply. A locked
                // unlimited world also hides the grid size except in speed mode, and story mode
                // hides its star counts for any unlimited world. FadeInTextComponents repeats
                // these rules.
                if (!WorldDataManager.WorldData(worldId).isUnlimitedLevel) {
                    GUIUtils.CancelDefaultTransitionAndHide(worldUnlimitedNodeComponents);
                    GUIUtils.CancelDefaultTransitionAndHide(worldUnlimitedLockedNodeComponents);
                } else {
                    GUIUtils.CancelDefaultTransitionAndHide(worldNodeComponents);

                    if (main.userInfo.UserWorldData(worldId).unlocked) {
                        GUIUtils.CancelDefaultTransitionAndHide(worldUnlimitedLockedNodeComponents);
                    } else {
                        GUIUtils.CancelDefaultTransitionAndHide(worldUnlimitedNodeComponents);
                        if (!main.IsGameState(Main.GS_MENU_WORLD_SPEED)) {
                            GUIUtils.CancelDefaultTransitionAndHide(textGridSize.transform);
                        }
                    }

                    if (main.IsGameState(Main.GS_MENU_WORLD_STORY)) {
                        GUIUtils.CancelDefaultTransitionAndHide(textStoryUserStars.transform);
                        GUIUtils.CancelDefaultTransitionAndHide(textStoryPlanetStars.transform);
                    }
                }
            }

			UpdateTextComponents();
		}
	}

    /// <summary>
    /// Nulls every cached text and node, so the next SpawnSharedElements rebuilds them and the
    /// fades never touch destroyed objects.
    /// </summary>
    private void DespawnSharedElements() {
		if (buttonBack != null) {
			Destroy(buttonBack.gameObject);
			buttonBack = null;
		}
		if (textComponents != null) {
			Destroy(textComponents.gameObject);
            textComponents = null;
			
            textWorldName = null;
            textStoryUserStars = null;
            textStoryPlanetStars = null;
            textGridSize = null;
            textSpeedBestSolved = null;
            textSpeedBestScore = null;
            spriteComp = null;

            textUserTotalStars = null;
            worldNodeComponents = null;
            worldUnlimitedNodeComponents = null;
            worldUnlimitedLockedNodeComponents = null;
            textStoryUnlimitedCount = null;
		}

        Utils.GCCollect();
	}

	/// <summary>
	/// Writes the current world's values. Story mode shows the user's stars and the maximum of
	/// three per level (30 levels give "/090"), and speed mode shows boards solved and the best
	/// score. World menus also take the board type from the first level and show the grid as
	/// tileSpan X tileSpan, such as "6X6", or "?X?" plus the unlimited count for unlimited worlds.
	/// </summary>
	private void UpdateTextComponents() {
		textWorldName.text = main.worldData.name;
		if (main.IsGameState(Main.GS_MENU_WORLD_STORY) || main.IsGameState(Main.GS_MENU_LEVEL)) {
			textStoryUserStars.text = main.userInfo.currentStoryWorldData.totalUserStars.ToString("000");
			textStoryPlanetStars.text = "/" + (main.worldData.levelCount * 3).ToString("000");
		} else {
            textSpeedBestSolved.text = main.userInfo.currentSpeedWorldData.speedModeBoardSolved.ToString("00");
            textSpeedBestScore.text = "BEST:" + main.userInfo.currentSpeedWorldData.speedModeHighScore;
		}

        if (main.IsGameState(Main.GS_MENU_WORLD)) {
            main.userInfo.boardType = main.worldData.levelData[0].boardType;

            if (!main.worldData.isUnlimitedLevel) {
                textGridSize.text = main.userInfo.tileSpan + "X" + main.userInfo.tileSpan;
            } else {
                textGridSize.text = "?X?";
                if (main.IsGameState(Main.GS_MENU_WORLD_STORY)) {
                    textStoryUnlimitedCount.text = main.userInfo.UserWorldData(worldId).unlimitedWorldCount.ToString("00");
                }
            }
        }
	}

	/// <summary>
	/// Called on each page switch. It fades out over 0.4 s everything UpdateTextComponents writes,
	/// including all three world node groups whichever one is shown.
	/// </summary>
	private void FadeOutTextComponents() {
        float duration = 0.4f;
        textWorldName.FadeOut(duration);

        if (spriteComp != null) {
            spriteComp.FadeOut(duration);
        }
        
		if (main.IsGameState(Main.GS_MENU_WORLD_STORY) || main.IsGameState(Main.GS_MENU_LEVEL)) {
			textStoryUserStars.FadeOut(duration);
			textStoryPlanetStars.FadeOut(duration);
		} else {
			textSpeedBestSolved.FadeOut(duration);
			textSpeedBestScore.FadeOut(duration);
		}

        if (main.IsGameState(Main.GS_MENU_WORLD)) {
            textGridSize.FadeOut(duration);

            GUIUtils.FadeOutAllChildComponents(worldNodeComponents, duration);
            GUIUtils.FadeOutAllChildComponents(worldUnlimitedNodeComponents, duration);
            GUIUtils.FadeOutAllChildComponents(worldUnlimitedLockedNodeComponents, duration);
        }
    }

    /// <summary>
    /// Fades back in under the same visibility rules SpawnSharedElements applied, so the hidden
    /// parts of unlimited worlds stay hidden.
    /// </summary>
    private void FadeInTextComponents() {
        float duration = 0.25f;
		textWorldName.FadeIn(duration);

        if (spriteComp != null) {
            spriteComp.FadeIn(duration);
        }

        if (main.IsGameState(Main.GS_MENU_WORLD_STORY) || main.IsGameState(Main.GS_MENU_LEVEL)) {
            if (!WorldDataManager.WorldData(worldId).isUnlimitedLevel) {
                textStoryUserStars.FadeIn(duration);
                textStoryPlanetStars.FadeIn(duration);
            }
		} else {
			textSpeedBestSolved.FadeIn(duration);
			textSpeedBestScore.FadeIn(duration);
		}

        if (main.IsGameState(Main.GS_MENU_WORLD)) {
            bool visible = true;
            if (!WorldDataManager.WorldData(worldId).isUnlimitedLevel) {
                FadeInAllChildComponents(worldNodeComponents, duration);
            } else if(main.userInfo.UserWorldData(worldId).unlocked) {
                FadeInAllChildComponents(worldUnlimitedNodeComponents, duration);
            } else {
                FadeInAllChildComponents(worldUnlimitedLockedNodeComponents, duration);
                visible = main.IsGameState(Main.GS_MENU_WORLD_SPEED);
            }

            if (visible) {
                textGridSize.FadeIn(duration);
            }
        }
    }

    /// <summary>
    /// Recursive, children first. A node with a Text is faded as text, otherwise as a Sprite if it
    /// has one, and a null transform is ignored.
    /// </summary>
    private void FadeInAllChildComponents(Transform t, float duration) {
        if (t != null) {
            for (int i = 0; i < t.childCount; i++) {
                FadeInAllChildComponents(t.GetChild(i), duration);
            }

            Text textComponent = t.GetComponent<Text>();
            if (textComponent != null) {
                textComponent.FadeIn(duration);
            } else {
                Sprite spriteComponent = t.GetComponent<Sprite>();
                if (spriteComponent != null) {
                    spriteComponent.FadeIn(duration);
                }
            }
        }
    }

	/// <summary>
	/// Called on the first bounce frame after a release, before the texts are refreshed. It applies
	/// DoubleTime to the same elements the fade-in would choose.
	/// </summary>
	private void FastenFadeOutTextComponent() {
        textWorldName.DoubleTime();

        if (spriteComp != null) {
            spriteComp.DoubleTime();
        }

        if (main.IsGameState(Main.GS_MENU_WORLD_STORY) || main.IsGameState(Main.GS_MENU_LEVEL)) {
			textStoryUserStars.DoubleTime();
			textStoryPlanetStars.DoubleTime();
		} else {
			textSpeedBestSolved.DoubleTime();
			textSpeedBestScore.DoubleTime();
		}

        if (main.IsGameState(Main.GS_MENU_WORLD)) {
            bool visible = true;
            if (!WorldDataManager.WorldData(worldId).isUnlimitedLevel) {
                GUIUtils.DoubleTimeAllChildComponents(worldNodeComponents);
            } else if (main.userInfo.UserWorldData(worldId).unlocked) {
                GUIUtils.DoubleTimeAllChildComponents(worldUnlimitedNodeComponents);
            } else {
                GUIUtils.DoubleTimeAllChildComponents(worldUnlimitedLockedNodeComponents);
                visible = main.IsGameState(Main.GS_MENU_WORLD_SPEED);
            }

            if (visible) {
                textGridSize.DoubleTime();
            }
        }
    }

    private void DespawnPlanet(int i) {
        // Destroys the planet and clears its slot, so Update's null checks stop the world screen
        // logic.
        AssetBundleManager.inst.Destroy(planets[i].transform);
        planets[i] = null;
    }

    /// <summary>
    /// Builds the tinted space background once, as a child of the menu with a random tint at alpha
    /// 0, then fades it in through Show. A later call reuses the existing object and only runs
    /// Show.
    /// </summary>
    public void SpawnSpaceBackground() {
        StartCoroutine(SpawnSpaceBackgroundObject(true));
    }

    private IEnumerator SpawnSpaceBackgroundObject(bool hideLoader = false) {
        string bundleName = "SpaceBackground";

        AssetBundleManager.inst.LoadAssetBundleAsync(bundleName, true);
        while (!AssetBundleManager.inst.IsAssetBundleLoaded(bundleName)) {
            yield return 0;
        }

        string assetName = bundleName;
        AssetBundleManager.inst.RequestAssetAsync(bundleName, assetName);
        while (!AssetBundleManager.inst.IsRequestedAssetReady(bundleName, assetName)) {
            yield return 0;
        }
        
        if (spaceBackground == null) {
            spaceBackground = AssetBundleManager.inst.Instantiate(bundleName, assetName, hideLoader);
            spaceBackgroundSprite = spaceBackground.GetComponent<tk2dSprite>();
            spaceBackgroundSprite.transform.parent = gameObject.transform;
            spaceBackgroundSprite.transform.localScale = Vector3.one;
            spaceBackgroundSprite.transform.position = gameObject.transform.position;
            RandColor();
            startColor = targetColor;
            startColor.a = 0f;
            spaceBackgroundSprite.color = startColor;
        }
        Show();
    }

    public void DespawnSpaceBackground() {
        if (spaceBackground != null) {
            AssetBundleManager.inst.Destroy(spaceBackground);
            spaceBackground = null;
        }
    }

    public void SpawnWorldScreen() {
		gameObject.active = true;
        StartCoroutine(SpawnWorldScreenObjects());
    }

    private IEnumerator SpawnWorldScreenObjects() {
        // Builds the world carousel. It refreshes world lock states, makes sure the group and
        // background exist, and spawns three planets around the current world. It then adds the
        // shared texts, page buttons and store subscriptions, enables dragging, removes leftover
        // level screen objects and fades the background in.
        main.userInfo.VerifyStoryWorldLockStates();

        if (worldScreenGroup == null) {
            worldScreenGroup = new GameObject("WorldScreen");
            worldScreenGroup.transform.parent = Main.inst.camera.transform;
        }

        // Starting slots for the three planets. At the first world they take CENTER, RIGHT and
        // RIGHT_MOST with planet 0 centred. At the last world they take LEFT_MOST, LEFT and CENTER
        // with planet 2 centred. Otherwise they take LEFT, CENTER and RIGHT with planet 1 centred.
        // The current world always starts at CENTER.
        int prefabStartId;
		if (worldId == 0) {
            prefabStartId = (int)WORLD_POS.CENTER;
            crrntPlanet = (int)WORLD_POS.LEFT_MOST;
        } else if(worldId == WorldDataManager.worldCount - 1) {
            prefabStartId = (int)WORLD_POS.LEFT_MOST;
            crrntPlanet = (int)WORLD_POS.CENTER;
        } else {
            prefabStartId = (int)WORLD_POS.LEFT;
            crrntPlanet = (int)WORLD_POS.LEFT;
        }

        Vector3 camAdjust = new Vector3(0f, Main.inst.camera.transform.position.y, 0f);
		
		starPosZ = Background.inst.planetsPrefab[(int)WORLD_POS.LEFT_MOST].position.z;

        string bundleName = "SpaceBackground";

        AssetBundleManager.inst.LoadAssetBundleAsync(bundleName, true);
        while (!AssetBundleManager.inst.IsAssetBundleLoaded(bundleName)) {
            yield return 0;
        }

        string assetName = bundleName;
        AssetBundleManager.inst.RequestAssetAsync(bundleName, assetName);
        while (!AssetBundleManager.inst.IsRequestedAssetReady(bundleName, assetName)) {
            yield return 0;
        }

        if (spaceBackground == null) {
            spaceBackground = AssetBundleManager.inst.Instantiate(bundleName, assetName, false);
            spaceBackgroundSprite = spaceBackground.GetComponent<tk2dSprite>();
            spaceBackgroundSprite.transform.parent = gameObject.transform;
            spaceBackgroundSprite.transform.localScale = Vector3.one;
            RandColor();
            startColor = targetColor;
            startColor.a = 0f;
            spaceBackgroundSprite.color = startColor;
        }

        Vector3 appScale = new Vector3(Main.APP_SCALE, Main.APP_SCALE, 1f);
        transform.parent.localScale = appScale;
        // The drag surface belongs to the space background on this screen.
        screenDragInput = spaceBackground.gameObject.GetComponent<DragItem>();
		
        bundleName = "Planets/PlanetTemplate";

        AssetBundleManager.inst.LoadAssetBundleAsync(bundleName, true);
        while (!AssetBundleManager.inst.IsAssetBundleLoaded(bundleName)) {
            yield return 0;
        }

        assetName = "PlanetTemplate";
        AssetBundleManager.inst.RequestAssetAsync(bundleName, assetName);
        while (!AssetBundleManager.inst.IsRequestedAssetReady(bundleName, assetName)) {
            yield return 0;
        }

		for (int i = 0; i < planets.Length; i++) {
            // The world shown by planet i. For world 3 in the middle case (crrntPlanet 1) this
            // gives worlds 2, 3 and 4, and world 0 gives 0, 1 and 2.
            int itrWorldId = worldId + i - crrntPlanet;
            planets[i] = AssetBundleManager.inst.Instantiate(bundleName, assetName).gameObject.GetComponent<ClickItem>();
			planets[i].Init();
            planets[i].transform.parent = worldScreenGroup.transform;
            planets[i].transform.localScale = new Vector3(Main.APP_SCALE, Main.APP_SCALE, 1f);
            Vector3 pos = Background.inst.planetsPrefab[prefabStartId + i].position * Main.APP_SCALE + camAdjust;
            pos.y += adjustY;
            pos.z = starPosZ;
            planets[i].transform.position = pos;
            // Planets start transparent, and SetPlanetFrame fades each one in once its animation
            // is loaded.
            planets[i].color = new Color(1f, 1f, 1f, 0f);

            SetPlanetFrame(i, itrWorldId, false, true);

			// The rest position is the spawn position, and drag and bounce both return here.
			planetsAnchor[i] = planets[i].transform.position;
			planets[i].transform.FindChild("TextAmount").gameObject.GetComponent<Text>().Init();
            UpdateWorldLockState(itrWorldId, planets[i]);
		}

		SpawnSharedElements();
        
        dragOffset = Vector3.zero;
        dragBounceTime = 1f;

        // The page distance is the spacing between the first two planets, and the snap threshold
        // is 40% of it.
        pageDistX = planets[1].transform.position.x - planets[0].transform.position.x;
        pageSnapThreshold = pageDistX * 0.4f;

        // On the world screen one page equals one world.
        crrntPage = worldId;

        CreatePageButtons(WorldDataManager.worldCount, camAdjust, worldScreenGroup.transform);

		ActivateAndroidWorldStore();

		Utils.LogWarning("MainMenu : Start Auto Restore Transaction");

		screenDragInput.disabled = false;
        screenDragInput.Reset();
        
		// Objects left from an earlier level screen are removed so they do not stay on screen.
		if (levelButtonsGroup != null) {
            StopCoroutine("SpawnLevelAsync");
            Destroy(levelButtonsGroup);
            levelButtonsGroup = null;
		}

		if (levelScreenGroup != null) {
            Destroy(levelScreenGroup);
			levelScreenGroup = null;
		}

		Show();
    }

    public void SpawnCreditScreen() {
        Main.IsOnCredit = true;
        StartCoroutine(SpawnCreditScreenObjects());
    }

    /// <summary>
    /// Loads the background, the credit roll and the credit buttons in that order. The roll starts
    /// at the horizontal screen centre and the camera's height with a target speed of 10, which
    /// Update eases into and later replaces. Its Target child marks where the roll stops.
    /// </summary>
    private IEnumerator SpawnCreditScreenObjects() {
        string bundleName = "SpaceBackground";

        AssetBundleManager.inst.LoadAssetBundleAsync(bundleName, true);
        while (!AssetBundleManager.inst.IsAssetBundleLoaded(bundleName)) {
            yield return 0;
        }

        string assetName = bundleName;
        AssetBundleManager.inst.RequestAssetAsync(bundleName, assetName);
        while (!AssetBundleManager.inst.IsRequestedAssetReady(bundleName, assetName)) {
            yield return 0;
        }

        if (spaceBackground == null) {
            spaceBackground = AssetBundleManager.inst.Instantiate(bundleName, assetName, false);
            spaceBackgroundSprite = spaceBackground.GetComponent<tk2dSprite>();
            spaceBackgroundSprite.transform.parent = gameObject.transform;
            spaceBackgroundSprite.transform.localScale = Vector3.one;
            RandColor();
            startColor = targetColor;
            startColor.a = 0f;
            spaceBackgroundSprite.color = startColor;
        }

        assetName = bundleName = "Credits";

        AssetBundleManager.inst.LoadAssetBundleAsync(bundleName, true);
        while (!AssetBundleManager.inst.IsAssetBundleLoaded(bundleName)) {
            yield return 0;
        }

        AssetBundleManager.inst.RequestAssetAsync(bundleName, assetName);
        while (!AssetBundleManager.inst.IsRequestedAssetReady(bundleName, assetName)) {
            yield return 0;
        }

        credits = AssetBundleManager.inst.Instantiate(bundleName, assetName, false);
        credits.localScale = new Vector3(Main.APP_SCALE * credits.localScale.x, Main.APP_SCALE * credits.localScale.y, 1f);
        credits.position = new Vector3(Screen.width * 0.5f, Main.inst.camera.transform.position.y, credits.position.z);
        
        creditVeloY = 0f;
        creditTargetVeloY = 10f;
        creditTarget = credits.FindChild("Target");
        creditLogo = credits.FindChild("TY").FindChild("Logo").gameObject.GetComponent<ClickItem>();

        // Dragging the background scrolls the credits.
        screenDragInput = spaceBackground.gameObject.GetComponent<DragItem>();
        screenDragInput.disabled = false;

        assetName = bundleName = "CreditButtons";

        AssetBundleManager.inst.LoadAssetBundleAsync(bundleName, true);
        while (!AssetBundleManager.inst.IsAssetBundleLoaded(bundleName)) {
            yield return 0;
        }

        AssetBundleManager.inst.RequestAssetAsync(bundleName, assetName);
        while (!AssetBundleManager.inst.IsRequestedAssetReady(bundleName, assetName)) {
            yield return 0;
        }

        creditsButtons = AssetBundleManager.inst.Instantiate(bundleName, assetName, false);
        creditsButtons.localScale = new Vector3(Main.APP_SCALE * creditsButtons.localScale.x, Main.APP_SCALE * creditsButtons.localScale.y, 1f);

        Vector3 pos = creditsButtons.position;
        pos.x *= Main.APP_SCALE;
        pos.y *= Main.APP_SCALE;
		pos.y += Main.inst.camera.transform.position.y;
        creditsButtons.position = pos;

        buttonBack = creditsButtons.FindChild("ButtonBack").gameObject.GetComponent<Button>();
        buttonEULA = creditsButtons.FindChild("ButtonEUA").gameObject.GetComponent<Button>();
        buttonPrivacy = creditsButtons.FindChild("ButtonPolicy").gameObject.GetComponent<Button>();

        Show();
    }

    /// <summary>
    /// Destroys the credits objects and clears their fields, resets Main.IsOnCredit, then lets
    /// DespawnSharedElements remove any shared texts.
    /// </summary>
    public void DespawnCreditScreen() {
		AssetBundleManager.inst.Destroy(spaceBackground);
        spaceBackground = null;
		
        AssetBundleManager.inst.Destroy(creditsButtons);
		creditsButtons = null;
        buttonBack = buttonEULA = buttonPrivacy = null;
		
        AssetBundleManager.inst.Destroy(credits);
        creditsButtons = credits = null;
        creditTarget = null;

        Main.IsOnCredit = false;

		DespawnSharedElements();
    }

    /// <summary>
    /// Shows a planet as unlocked or locked. Unlocked means no lock icons, white, and the world's
    /// new flag cleared and saved. Locked means a star or price requirement, the grey tint, and the
    /// new badge taken from the flag. A star requirement takes precedence when both are set.
    /// </summary>
    private void UpdateWorldLockState(int id, ClickItem planet) {
        Utils.LogWarning("MainMenu.UpdateWorldLockState id: " + id);

        if (main.userInfo.UserWorldData(id).unlocked) {
            planet.transform.FindChild("LockStar").gameObject.active = false;
            planet.transform.FindChild("LockMoney").gameObject.active = false;
            planet.transform.FindChild("TextAmount").gameObject.active = false;

            // While the background tween changes alpha on the world menu, colorRGB is set instead
            // of color, leaving the planet's alpha fade to run.
            if (t < 1f && main.IsGameState(Main.GS_MENU_WORLD) && startColor.a != targetColor.a) {
                planet.colorRGB = new Color(1f, 1f, 1f);
            } else {
                planet.color = new Color(1f, 1f, 1f, 1f);
            }

            // The new flag is cleared and saved the first time an unlocked world is shown.
            if (WorldDataManager.WorldData(id).isNew) {
                WorldDataManager.WorldData(id).isNew = false;

                WorldDataManager.SaveWorld(id);
            }
            planet.transform.FindChild("New").gameObject.active = false;					
        } else {
            planet.transform.FindChild("TextAmount").gameObject.active = true;

            if (WorldDataManager.WorldData(id).lockStars > 0) {
                planet.transform.FindChild("LockStar").gameObject.active = true;
                planet.transform.FindChild("LockMoney").gameObject.active = false;
                planet.transform.FindChild("TextAmount").gameObject.GetComponent<Text>().text = 
                    WorldDataManager.WorldData(id).lockStars.ToString();
            } else if (WorldDataManager.WorldData(id).lockMoney > 0f) {
                planet.transform.FindChild("LockStar").gameObject.active = false;
                planet.transform.FindChild("LockMoney").gameObject.active = true;
                // For example, a price of 1.99 shows as "$1.99".
                planet.transform.FindChild("TextAmount").gameObject.GetComponent<Text>().text =
                    WorldDataManager.WorldData(id).lockMoney.ToString("$0.00");
            }

            if (t < 1f && main.IsGameState(Main.GS_MENU_WORLD) && startColor.a != targetColor.a) {
                planet.colorRGB = LOCKED_PLANET_COLOR;
            } else {
                planet.color = LOCKED_PLANET_COLOR;
            }
            planet.transform.FindChild("New").gameObject.active = WorldDataManager.WorldData(id).isNew;
        }
    }
	
	/// <summary>
	/// Handles a purchase completed while the world is centred: it marks the world paid, unlocks it
	/// and refreshes the centred planet. Unlimited worlds also swap their locked node for the
	/// unlocked one, so their texts are faded out, rewritten and faded in.
	/// </summary>
	public void OnWorldPurchased() {
		int id = worldId;
        Utils.LogWarning("MainMenu.OnWorldPurchased id:" + id);

		main.userInfo.userWorldData[id].paid = true;
		
		UnlockWorld(id, planets[crrntPlanet]);

		if (main.worldData.isUnlimitedLevel) {
			FadeOutTextComponents();
			UpdateTextComponents();
			FadeInTextComponents();
		}
	}

	/// <summary>
	/// Marks the world unlocked and saves, then refreshes the centred planet if the world menu is
	/// showing.
	/// </summary>
	private void UnlockWorld(int id, ClickItem planet) {
        Utils.LogWarning("MainMenu.UnlockWorld ClickItem planet id:" + id);
		main.userInfo.userWorldData[id].unlocked = true;
		UserInfoManager.Save();
		
		if (main.IsGameState(Main.GS_MENU_WORLD)) {
			UpdateWorldLockState(id, planets[crrntPlanet]);
		}
	}
	private void UnlockWorld(int id) {//from Restore, it does not pass a planet
		 
        Utils.LogWarning("MainMenu.UnlockWorld id:" + id);

        Utils.LogWarning("MainMenu.UnlockWorld Detail:" + main.userInfo.userWorldData[id].ToString());

		main.userInfo.UserWorldData(id).unlocked = true;

		UserInfoManager.Save();
		
		if (main.IsGameState(Main.GS_MENU_WORLD)) {
			
            Utils.LogWarning("MainMenu.UnlockWorld Main.GS_MENU_WORLD");
			UpdateWorldLockState(id, planets[crrntPlanet]);
		}
	}

    /// <summary>
    /// Lays out count indicator buttons in a centred row, with gaps 1.5 times the button width. The
    /// first button centre is (Screen.width - groupSize + width) / 2. For example, width 20, 5
    /// buttons and a 640 screen give groupSize 100 + 120 = 220 and centres at 220, 270, ..., 420,
    /// centred on 320.
    /// </summary>
    private void CreatePageButtons(int count, Vector3 camAdjust, Transform parentTransform) {
        pageButtons = new ClickItem[count];

		float buttonScaledScale = ((BoxCollider)Background.inst.pageButtonPrefab.collider).size.x * Main.APP_SCALE;
		float gapSize = buttonScaledScale * 1.5f;
		float groupSize = buttonScaledScale * pageButtons.Length + gapSize * (pageButtons.Length - 1);
		float buttonsScale = Main.APP_SCALE;
		// If the row is wider than 51% of the screen, width and gap shrink by the same factor. For
		// example, a 440-wide row on a 640 screen has a limit of 326.4, a factor of about 0.742.
		if (groupSize > Screen.width * 0.51f) {
			buttonsScale = Screen.width * 0.51f / groupSize;
			buttonScaledScale *= buttonsScale;
			gapSize = buttonScaledScale * 1.5f;
            buttonsScale *= Main.APP_SCALE;
            groupSize = buttonScaledScale * pageButtons.Length + gapSize * (pageButtons.Length - 1);
        }

        float posX = (Screen.width - groupSize + buttonScaledScale) * 0.5f;
        for (int i = 0; i < pageButtons.Length; i++) {
            pageButtons[i] = ((Transform)Instantiate(Background.inst.pageButtonPrefab)).gameObject.GetComponent<ClickItem>();
            pageButtons[i].Init();
            pageButtons[i].transform.parent = parentTransform;
            pageButtons[i].transform.localScale = new Vector3(Main.APP_SCALE, Main.APP_SCALE, 1f);
            Vector3 pos = Background.inst.pageButtonPrefab.position * Main.APP_SCALE + camAdjust;
            pos.x = posX;
            pos.y += adjustY;
            pos.z = starPosZ;
            pageButtons[i].transform.position = pos;
            posX += buttonScaledScale + gapSize;
        }

        // The current page starts highlighted, so crrntPage must be set before this call.
        pageButtons[crrntPage].Play("down");
    }

	private void DestroyPageButtons() {
		if (pageButtons != null) {
			for (int i = 0; i < pageButtons.Length; i++) {
                if (pageButtons[i] != null) {
                    Destroy(pageButtons[i].gameObject);
                    pageButtons[i] = null;
				}
			}
			pageButtons = null;
		}
	}

    /// <summary>
    /// Tears down the carousel. StopAllCoroutines comes first so pending bundle or planet animation
    /// loads cannot touch destroyed planets, and every cached animation is destroyed. Page buttons
    /// are destroyed and the drag surface disabled only when destroyPageButtons is true, but
    /// screenDragInput is cleared either way. It also saves user data, frees memory and drops the
    /// purchase subscriptions.
    /// </summary>
    private void DespawnWorldScreen(bool destroyPageButtons) {
        StopAllCoroutines();
		for (int i = 0; i < planets.Length; i++) {
            if (planets[i] != null) {
                DespawnPlanet(i);
            }
        }

        Destroy(worldScreenGroup);
        worldScreenGroup = null;

        foreach (string key in planetsAnim.Keys) {
            if (planetsAnim[key] != null) {
                AssetBundleManager.inst.Destroy(planetsAnim[key].transform);
            }
        }
        planetsAnim.Clear();

        if (destroyPageButtons) {
            DestroyPageButtons();

            if (screenDragInput != null) {
                screenDragInput.disabled = true;
            }
        }

        AssetBundleManager.inst.Destroy(spaceBackground);
        spaceBackground = null;

        screenDragInput = null;
        UserInfoManager.Save();

        Utils.GCCollect();
        Resources.UnloadUnusedAssets();
		
		DeactivateWorldStoreKit();
	}

    /// <summary>
    /// Enters the level grid for the story world. It builds the shared texts and the screen and
    /// button groups under the camera, and takes the button group's current position as the anchor
    /// of page 0. Page spacing is 1.09 times the planet slot spacing, and SpawnLevelAsync creates
    /// the buttons over several frames.
    /// </summary>
    public void SpawnLevelScreen() {
        SpawnSharedElements();
        Utils.LogWarning("MainMenu.SpawnLevelScreen main.userInfo.storyWorldIdInt:" + main.userInfo.storyWorldIdInt);
        // Setting worldId also reloads main.worldData for the story world.
        worldId = main.userInfo.storyWorldIdInt;

        if (levelScreenGroup == null) {
            levelScreenGroup = new GameObject("LevelScreen");
            levelScreenGroup.transform.parent = Main.inst.camera.transform;
        }

        Vector3 camAdjust = new Vector3(0f, Main.inst.camera.transform.position.y, 0f);

        crrntPage = 0;

        if (levelButtonsGroup == null) {
            levelButtonsGroup = new GameObject("LevelButtonsGroup");
            levelButtonsGroup.transform.parent = Main.inst.camera.transform;
        }
        levelButtonsAnchorPos = levelButtonsGroup.transform.position;

        Vector3 pos = transform.position;
        pos.y = camAdjust.y;
        transform.position = pos;

        pageDistX = (Background.inst.planetsPrefab[1].position.x - Background.inst.planetsPrefab[0].position.x) * 1.09f * Main.APP_SCALE;
        pageSnapThreshold = pageDistX * 0.4f;

        StartCoroutine(SpawnLevelAsync(camAdjust));
    }

    /// <summary>
    /// Loads the world's level background from "LevelBG/" + shortName and makes it the drag
    /// surface, after hiding the space background at once. It then creates the page indicators and
    /// the level buttons page by page. When all are created, the space background is destroyed.
    /// </summary>
    private IEnumerator SpawnLevelAsync(Vector3 camAdjust) {
        string assetName = main.worldData.shortName;
        string bundleName = "LevelBG/" + assetName;

        AssetBundleManager.inst.LoadAssetBundleAsync(bundleName, true);
        while (!AssetBundleManager.inst.IsAssetBundleLoaded(bundleName)) {
            yield return 0;
        }

        AssetBundleManager.inst.RequestAssetAsync(bundleName, assetName);
        while (!AssetBundleManager.inst.IsRequestedAssetReady(bundleName, assetName)) {
            yield return 0;
        }

        levelBackground = AssetBundleManager.inst.Instantiate(bundleName, assetName);

        levelBackground.parent = Main.inst.camera.transform;
        Vector3 scale = levelBackground.localScale * Main.APP_SCALE;
        scale.z = 1f;
        levelBackground.localScale = scale;
        Vector3 pos = levelBackground.position * Main.APP_SCALE + camAdjust;
        pos.y += bgAdjustY;
        pos.z = levelBackground.position.z;
        levelBackground.position = pos;

        // Alpha 0 with t = 1 hides the space background without a tween.
        Color bgcolor = spaceBackgroundSprite.color;
        bgcolor.a = 0f;
        spaceBackgroundSprite.color = targetColor = startColor = bgcolor;
        t = 1f;

        screenDragInput = levelBackground.gameObject.GetComponent<DragItem>();

        int levelCount = main.worldData.levelCount;
        // For example, 45 levels give 3 pages, the last holding 5 buttons.
        levelPageCount = Mathf.CeilToInt((float)levelCount / (float)MAX_LEVEL_BUTTONS_PER_PAGE);
        levelButtons = new Button[levelPageCount, MAX_LEVEL_BUTTONS_PER_PAGE];

        crrntPage = 0;
        CreatePageButtons(levelPageCount, camAdjust, levelScreenGroup.transform);

        Vector3 buttonSize = ((BoxCollider)Background.inst.levelButtonPrefab.collider).size;
        float spaceX = buttonSize.x * 1.15f * Main.APP_SCALE;
        float spaceY = buttonSize.y * 1.07f * Main.APP_SCALE;
        // Each page is a 4 by 5 grid centred on the centre planet slot. Columns sit at -1.5, -0.5,
        // 0.5 and 1.5 times spaceX and rows run from +2 to -2 times spaceY, and each next page is
        // shifted right by pageDistX.
        Vector3 groupCenter = Background.inst.planetsPrefab[(int)WORLD_POS.CENTER].position * Main.APP_SCALE;

        Vector3 buttonPos = Vector3.zero;
        float pageInitX = groupCenter.x - spaceX * 1.5f;
        float pageInitY = groupCenter.y + spaceY * 2f + adjustY;

        int totalLevel = 0;
        for (int page = 0; page < levelPageCount; page++) {
            buttonPos.x = pageInitX;
            buttonPos.y = pageInitY;
            int col = 0;
            for (int i = 0; i < MAX_LEVEL_BUTTONS_PER_PAGE; i++) {
                pos = buttonPos + camAdjust;
                // The loop spans several frames, so it stops if the group or the button array has
                // been cleared in the meantime.
                if (levelButtonsGroup == null) {
                    break;
                }
                pos.x += levelButtonsGroup.transform.position.x;
                pos.z = starPosZ;

                if (levelButtons == null) {
                    break;
                }

                CreateLevelButton(page, i, pos, main.userInfo.UserWorldData(worldId).IsStoryLevelUnlocked(totalLevel));
                
                // totalLevel counts across pages. Reaching levelCount ends this page, and since
                // the page count is a ceiling, the outer loop then ends too.
                if (++totalLevel == levelCount) {
                    break;
                }

                buttonPos.x += spaceX;
				col++;

				if (col == 4) {
					col = 0;
					buttonPos.x = pageInitX;
					buttonPos.y -= spaceY;
					
					// Pacing: with no world entry in the menu trace a row of four appears every
					// 0.025 s, and with one, a single button appears each frame.
					if (!main.HasMenuTrace(Main.GS_MENU_WORLD)) {
                        yield return new WaitForSeconds(0.025f);
					}
				}

                if (main.HasMenuTrace(Main.GS_MENU_WORLD)) {
                    yield return 0;
                }
			}

            if (levelButtons == null) {
                break;
            }

			pageInitX += pageDistX;
		}
		
		if (spaceBackground != null) {
            AssetBundleManager.inst.Destroy(spaceBackground);
            spaceBackground = null;
		}
    }

    /// <summary>
    /// Creates one level button under the group. The level index is page * 20 + slot, so page 1
    /// slot 4 is level 24, labelled "025". An unsolved level is disabled when locked, and bronze,
    /// silver and gold swap in the matching animation. Button and label fade in over 0.5 s.
    /// </summary>
    private void CreateLevelButton(int page, int id, Vector3 pos, bool unlocked) {
        if (levelButtons == null) {
            return;
        }

        int index = page * MAX_LEVEL_BUTTONS_PER_PAGE + id;
        int stars = main.userInfo.currentStoryWorldData.GetStoryLevelStars(index);

        levelButtons[page, id] = ((Transform)Instantiate(Background.inst.levelButtonPrefab)).gameObject.GetComponent<Button>();
        levelButtons[page, id].Init();
        levelButtons[page, id].transform.parent = levelButtonsGroup.transform;
        levelButtons[page, id].transform.localScale = new Vector3(Main.APP_SCALE, Main.APP_SCALE, 1f);
        levelButtons[page, id].transform.position = pos;

        tk2dAnimatedSprite anim;

        switch (stars) {
            case (int)StoryLevelStarsType.NOT_SOLVED_YET: // unsolved
                levelButtons[page, id].disabled = !unlocked;
                break;
            case (int)StoryLevelStarsType.BRONZE_STAR: // bronze
                anim = levelButtons[page, id].gameObject.GetComponent<tk2dAnimatedSprite>();
                anim.anim = Background.inst.levelButtonBronzeAnim.GetComponent<tk2dSpriteAnimation>();
                anim.Play();
                break;
            case (int)StoryLevelStarsType.SILVER_STAR: // silver
                anim = levelButtons[page, id].gameObject.GetComponent<tk2dAnimatedSprite>();
                anim.anim = Background.inst.levelButtonSilverAnim.GetComponent<tk2dSpriteAnimation>();
                anim.Play();
                break;
            case (int)StoryLevelStarsType.GOLD_STAR: // gold
                anim = levelButtons[page, id].gameObject.GetComponent<tk2dAnimatedSprite>();
                anim.anim = Background.inst.levelButtonGoldAnim.GetComponent<tk2dSpriteAnimation>();
                anim.Play();
                break;
        }
        levelButtons[page, id].color = new Color(1f, 1f, 1f, 0f);
        levelButtons[page, id].FadeIn(0.5f);

        Text textComponent = levelButtons[page, id].transform.FindChild("TextLevelId").gameObject.GetComponent<Text>();
        textComponent.Init();
        textComponent.text = (index + 1).ToString("000");
        textComponent.color = new Color(1f, 1f, 1f, 0f);
        textComponent.FadeIn(0.5f);
    }

    private void DespawnLevelScreen() {
        // Stops the building coroutine first, then destroys buttons, background, indicators and
        // groups. levelButtons is indexed without a null check here, so the level screen must have
        // been built.
        StopAllCoroutines();
        for (int i = 0; i < levelPageCount; i++) {
            for (int j = 0; j < MAX_LEVEL_BUTTONS_PER_PAGE; j++) {
                if (levelButtons[i, j] != null) {
                    levelButtons[i, j].transform.FindChild("TextLevelId").gameObject.GetComponent<Text>().FadeOut(0.2f);
                    Destroy(levelButtons[i, j].gameObject);
                    levelButtons[i, j] = null;
                }
            }
        }
        levelButtons = null;

        AssetBundleManager.inst.Destroy(levelBackground);

        DestroyPageButtons();

        if (levelButtonsGroup != null) {
            Destroy(levelButtonsGroup);
            levelButtonsGroup = null;
        }

        if (levelScreenGroup != null) {
            Destroy(levelScreenGroup);
            levelScreenGroup = null;
        }

        Utils.GCCollect();
        Resources.UnloadUnusedAssets();
    }

	/// <summary>
	/// Feeds each touch, or the mouse in the editor, to the per-event overload and reports whether
	/// anything handled it. The first touch that is handled wins, and nothing is processed while
	/// waiting for the server.
	/// </summary>
	private bool ProcessInput() {
        if (main.IsGameState(Main.GS_WAIT_FOR_SERVER)) {
            return false;
        }

		if (!Application.isEditor) {
			foreach (Touch touch in Input.touches) {
				if (ProcessInput(touch.phase == TouchPhase.Began, touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary, touch.phase == TouchPhase.Ended, touch.position)) {
					return true;
				}
			}
		} else if (ProcessInput(Input.GetMouseButtonDown(0), Input.GetMouseButton(0), Input.GetMouseButtonUp(0), Input.mousePosition)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Routes one pointer event in order: ads, then an open popup (the options buttons or
	/// PopupManager), then the drag surface, then the buttons of the live screen. A true return
	/// means the event changed screens or was consumed.
	/// </summary>
	private bool ProcessInput(bool pressed, bool hold, bool released, Vector2 inputPosition) {
        Ray screenToRay = Main.inst.camera.camera.ScreenPointToRay(new Vector3(inputPosition.x, inputPosition.y, 0f));

        if (AdsManager.ProcessInput(pressed, hold, released, screenToRay)) {
            return true;
        }

		if (main.IsGameState(Main.GS_POPUP)) {
            // The options popup's buttons are handled here only while none of its sub-popups
            // (EULA, privacy, reset) is open. Otherwise PopupManager gets the event.
            if (main.IsGameState(Main.GS_POPUP_WCS_OPTIONS) && !main.IsGameState(Main.GS_POPUP_WCS_EULA) 
                                                            && !main.IsGameState(Main.GS_POPUP_WCS_PRIVACY)
                                                            && !main.IsGameState(Main.GS_POPUP_WCS_RESET)) {
                bool itemClicked = false;
                if (buttonOptionBack == null) {
                    return false;
                }
                if (buttonOptionBack.ProcessInput(pressed, hold, released, screenToRay)) {
                    main.gameState &= ~Main.GS_POPUP_WCS_OPTIONS;
                    return true;
                }
                if (buttonOptionMoreGames.ProcessInput(pressed, hold, released, screenToRay)) {
                    Application.OpenURL(Main.URL_APPSTORE);
                    itemClicked = true;
				}
                if (buttonOptionRestore.ProcessInput(pressed, hold, released, screenToRay)) {
                    // Restore subscribes to purchase results, queries the inventory and shows the
                    // waiting indicator, which the inventory callbacks close.
                    ActivateAndroidWorldStore();

                    InitAndroidStoreKit();

                    Utils.LogWarning("MainMenu : ProcessInput : Begine Restore World");

                    PopupManager.inst.StartServerCommunication();
                    itemClicked = true;
				}
                if (buttonOptionReset.ProcessInput(pressed, hold, released, screenToRay)) {
                    main.gameState |= Main.GS_POPUP_WCS_RESET;
                    itemClicked = true;
				}
                // The credits replace the welcome screen, and both ways back reopen the options
                // popup.
                if (buttonOptionCredits.ProcessInput(pressed, hold, released, screenToRay)) {
                    main.gameState &= ~Main.GS_POPUP_WCS_OPTIONS;
                    DespawnWelcomeScreen();
                    Utils.LogWarning("MainMenu.ProcessInput : buttonOptionCredits");
                    SpawnCreditScreen();
                    itemClicked = true;
                    AchievementManager.NotifyCreditViewed();
                }
                if (buttonOptionFacebook.ProcessInput(pressed, hold, released, screenToRay)) {
					Application.OpenURL(Main.URL_FACEBOOK);
                    itemClicked = true;
			    }
				return itemClicked;
            }
			return PopupManager.inst.ProcessInput(pressed, hold, released, inputPosition);
		}

        // Holding the back button withholds input from the drag surface, so pressing back does not
        // start a drag.
        bool isScreenDraggingEnabled = buttonBack != null && (buttonBack.isClickHold || buttonBack.holdTouch);
        bool isLevelDraggingEnabled = screenDragInput != null && !screenDragInput.isDragging;

        if (!isScreenDraggingEnabled && screenDragInput != null) {
            screenDragInput.ProcessInput(pressed, hold, released, screenToRay);
        }

        if (main.IsGameState(Main.GS_MENU_WELCOME)) {
			// The welcome state without a welcome screen means the credits are showing.
			if (welcomeScreen == null) {
                if (buttonBack != null && buttonBack.ProcessInput(pressed, hold, released, screenToRay)) {
					DespawnCreditScreen();
                    StartCoroutine(SpawnWelcomeScreen());
					main.gameState |= Main.GS_POPUP_WCS_OPTIONS;
					return true;
                } else if (buttonEULA != null && buttonEULA.ProcessInput(pressed, hold, released, screenToRay)) {
					main.gameState |= Main.GS_POPUP_WCS_EULA;
					return true;
				} else if (buttonPrivacy != null && buttonPrivacy.ProcessInput(pressed, hold, released, screenToRay)) {
					main.gameState |= Main.GS_POPUP_WCS_PRIVACY;
					return true;
                } else if (creditLogo != null && creditLogo.ProcessInput(pressed, hold, released, screenToRay)) {
                    Application.OpenURL(Main.URL_FANPAGE);
                    return true;
				} else {
                    // Any other input drags the credits, and the drag delta is read and reset on
                    // each event.
                    dragOffset.y = screenDragInput.diff.y;
                    screenDragInput.ResetDragDiff();
                }
				return false;
			}

            bool itemClicked = false;
			// Story and speed each leave the welcome state for the matching world menu and show
			// the ad banner.
			if (buttonStoryMode.ProcessInput(pressed, hold, released, screenToRay)) {
                main.gameState &= ~Main.GS_MENU_WELCOME;
				main.gameState |= Main.GS_MENU_WORLD_STORY;
                DespawnWelcomeScreen();
                SpawnWorldScreen();
                AudioManager.inst.PlayGUIEnterSfx();
                AdsManager.ShowAdBanner();
				return true;
			} else if (buttonSpeedMode.ProcessInput(pressed, hold, released, screenToRay)) {
                main.gameState &= ~Main.GS_MENU_WELCOME;
				main.gameState |= Main.GS_MENU_WORLD_SPEED;
                DespawnWelcomeScreen();
                SpawnWorldScreen();
                AudioManager.inst.PlayGUIEnterSfx();
                AdsManager.ShowAdBanner();
				return true;
			}
            if (buttonOptions.ProcessInput(pressed, hold, released, screenToRay)) {
				main.gameState |= Main.GS_POPUP_WCS_OPTIONS;
				itemClicked = true;
			}
            if (buttonShop != null && buttonShop.ProcessInput(pressed, hold, released, screenToRay)) {
				main.gameState |= Main.GS_POPUP_WCS_BOOSTER;
				itemClicked = true;
			}
            if (switchSound.ProcessInput(pressed, hold, released, screenToRay)) {
				main.SwitchSound(switchSound.isOn);
				itemClicked = true;
			}
            if (buttonGameCenter.ProcessInput(pressed, hold, released, screenToRay)) {
			
				if (PPLGameCenterManager.inst.IsPlayerAuthenticated()) {
					GameCenterBinding.showAchievements();
					buttonGameCenter.isOn = true;
				} else {
					PPLGameCenterManager.inst.Init();
					buttonGameCenter.isOn = false;
                }
                itemClicked = true;
            }
            if(buttonFacebook.ProcessInput(pressed,hold,released,screenToRay)){

                if (FacebookAndroid.isSessionValid()) {
                    Utils.LogWarning("MainMenu.ProcessInput : FacebookAndroid.isSessionValid()==TRUE)");
                    buttonFacebook.isOn = true;
                } else {
                    Utils.LogWarning("MainMenu.ProcessInput : FacebookAndroid.isSessionValid()==FALSE)");
                    FacebookUtility.login();
                    buttonFacebook.isOn = false;
                }
				itemClicked = true;
			}
            if(buttonTwitter.ProcessInput(pressed,hold,released,screenToRay)){
			
                if (TwitterAndroid.isLoggedIn()) {
                    buttonTwitter.isOn = true;
                    EtceteraAndroid.showAlert(string.Empty, "You are already logged in as a Twitter user", "OK");
                } else {
					TwitterUtility.login();
                    buttonTwitter.isOn = false;
				}
				itemClicked = true;
			}
			return itemClicked;

        } else if (main.IsGameState(Main.GS_MENU_WORLD)) {
            // While planets are still spawning, input is ignored.
            if (planets[0] == null || planets[1] == null || planets[2] == null) {
                return false;
            }

            // A new press records how far the centred planet already sits from its anchor, so the
            // drag continues from there.
            if (pressed) {
                startOffset = planets[crrntPlanet].transform.position - planetsAnchor[crrntPlanet];
            }

            // Taps count only when no drag is active and the bounce is past halfway.
            if (isLevelDraggingEnabled && dragBounceTime > 0.5f) {
                if (planets[crrntPlanet].ProcessInput(pressed, hold, released, screenToRay)) {
                    // Tapping the centred planet of an unlocked world opens the size popup for
                    // unlimited worlds. Otherwise speed mode starts a random level in [0,
                    // levelCount) and story mode opens the level grid. A locked world with a price
                    // opens the buy popup, and any tap on the centred planet is consumed.
                    if (main.userInfo.userWorldData[worldId].unlocked) {

                        main.worldData = WorldDataManager.WorldData(worldId);
                        if (main.worldData.isUnlimitedLevel) {
                            main.gameState |= Main.GS_POPUP_WORLD_SIZE;
                        } else if (main.IsGameState(Main.GS_MENU_WORLD_SPEED)) {
                            DespawnWorldScreen(true);
                            DespawnSharedElements();

                            int gameId = Random.Range(0, main.worldData.levelCount);
                            main.userInfo.gameId = gameId;
                            BoardDataManager.LoadBoardData(main.worldData.levelData[gameId].boardType, 
                                main.worldData.levelData[gameId].boardId);
                        
                            main.LeaveMenuWithTrace(Main.GS_MENU_WORLD);
                            main.speedModeDuration = main.worldData.speedModeDuration;
                            main.StartSpeedMode(main.worldData.levelSchemeId, main.worldData.cubeSchemeId, main.userInfo.tileSpan);

                            DespawnWorldScreen(true);
                            Hide(0.25f);
                            AudioManager.inst.PlayGUIEnterSfx();
                        } else {
                            DespawnWorldScreen(true);
                            main.LeaveMenuWithTrace(Main.GS_MENU_WORLD);
                            main.gameState |= Main.GS_MENU_LEVEL;
                            // Despawning and then spawning rebuilds the texts with the level
                            // prefab, because SpawnSharedElements builds only when none exist.
                            DespawnSharedElements();
                            SpawnSharedElements();
                            
                            SpawnLevelScreen();
                            AudioManager.inst.PlayGUIEnterSfx();
                        }
                    } else if (WorldDataManager.WorldData(worldId).lockMoney > 0f) {
                        main.gameState |= Main.GS_POPUP_WORLD_BUY;
                    }
                    return true;
                } else if (planets[(crrntPlanet + 1) % 3].ProcessInput(pressed, hold, released, screenToRay)) {
                    // Tapping the right neighbour pages right and tapping the left neighbour pages
                    // left. anchorDistX starts the bounce from the current position.
                    NextWorldPageRight();
                    anchorDistX = planets[crrntPlanet].transform.position.x - planetsAnchor[crrntPlanet].x;
                    dragBounceTime = 0f;
                } else if (planets[(crrntPlanet + 2) % 3].ProcessInput(pressed, hold, released, screenToRay)) {
                    NextWorldPageLeft();
                    anchorDistX = planets[crrntPlanet].transform.position.x - planetsAnchor[crrntPlanet].x;
                    dragBounceTime = 0f;
                } else {
                    // Tapping a page indicator moves one world toward it, not straight to it.
                    for (int i = 0; i < pageButtons.Length; i++) {
                        if (pageButtons[i].ProcessInput(pressed, hold, released, screenToRay)) {
                            if (i > worldId) {
                                NextWorldPageRight();
                                anchorDistX = planets[crrntPlanet].transform.position.x - planetsAnchor[crrntPlanet].x;
                                dragBounceTime = 0f;
                            } else if (i < worldId) {
                                NextWorldPageLeft();
                                anchorDistX = planets[crrntPlanet].transform.position.x - planetsAnchor[crrntPlanet].x;
                                dragBounceTime = 0f;
                            }
                            break;
                        }
                    }

                    if (planets[planets.Length - 1] != null) {
                        if (buttonBack.ProcessInput(pressed, hold, released, screenToRay)) {
							// Back clears both world mode bits and returns to the welcome screen.
							main.gameState &= ~ (Main.GS_MENU_WORLD_SPEED | Main.GS_MENU_WORLD_STORY);
							main.gameState |= Main.GS_MENU_WELCOME;
							DespawnWorldScreen(true);
                            StartCoroutine(SpawnWelcomeScreen());
							AudioManager.inst.PlayGUIExitSfx();
							DespawnSharedElements();
                            AdsManager.RemoveAdBanner();
						} else if (buttonBack.isClickHold && pressed && screenDragInput != null) {
                            // Back is held while pressing, so the drag surface is fully reset and
                            // no drag begins.
                            screenDragInput.FullReset();
                        }
					}
				}
            }
        } else if (main.IsGameState(Main.GS_MENU_LEVEL)) {
            if (levelButtons != null) {
                // With no drag, the current page's buttons are checked. A press launches level
                // crrntPage * 20 + slot; otherwise the method notes whether any button is held.
                if (screenDragInput != null && !screenDragInput.isDragging) {
                    levelButtonPressed = false;

                    for (int i = 0; i < MAX_LEVEL_BUTTONS_PER_PAGE; i++) {
                        Utils.LogWarning("MAX_LEVEL_BUTTONS_PER_PAGE : " + MAX_LEVEL_BUTTONS_PER_PAGE);
                        Utils.LogWarning("I = : " + i);
                        Button button = levelButtons[crrntPage, i];
                        if (button != null) {
                            Utils.LogWarning("button = : " + button.name);
                            if (button.ProcessInput(pressed, hold, released, screenToRay)) {
                                Utils.LogWarning("Button Pressed = : TRUE ");

                                DespawnLevelScreen();
                                Utils.LogWarning("DespawnLevelScreen() = : Done ");

                                DespawnSharedElements();
                                Utils.LogWarning("DespawnSharedElements() = : Done ");

                                main.userInfo.gameId = crrntPage * MAX_LEVEL_BUTTONS_PER_PAGE + i;
                                Utils.LogWarning("Game ID = :" + (crrntPage * MAX_LEVEL_BUTTONS_PER_PAGE + i));

                                BoardDataManager.LoadBoardData(main.worldData.levelData[main.userInfo.gameId].boardType,
                                    main.worldData.levelData[main.userInfo.gameId].boardId);

                                Utils.LogWarning("BoardDataManager.LoadBoardData() = : Done");

                                main.LeaveMenuWithTrace(Main.GS_MENU_LEVEL);
                                Utils.LogWarning("main.LeaveMenuWithTrace("+Main.GS_MENU_LEVEL+") = : Done");

                                
                                main.StartStoryMode();
                                Utils.LogWarning("main.StartStoryMode() = : Done");

                                Hide(0.1f);
                                AudioManager.inst.PlayGUIEnterSfx();
                                Utils.LogWarning("AudioManager.inst.PlayGUIEnterSfx() = : Done");

                                return true;
                            }
                            Utils.LogWarning("Button Pressed = : False ");

                            levelButtonPressed |= button.holdTouch || button.isClickHold;
                        }else{
                            Utils.LogWarning("button = : NULL");

                        }

                    }
                } else if (levelButtonPressed) {
                    // A drag began while a button was held, so the held buttons are released and
                    // startOffset is rebased so the group does not jump.
                    for (int i = 0; i < MAX_LEVEL_BUTTONS_PER_PAGE; i++) {
                        if (levelButtons[crrntPage, i] != null && levelButtons[crrntPage, i].isClickHold) {
                            levelButtons[crrntPage, i].Reset();
                        }
                    }
                    levelButtonPressed = false;
                    startOffset = levelButtonsGroup.transform.position - levelButtonsAnchorPos;
                }
            }

            // Paging and back work only while no level button is held.
            if (!levelButtonPressed && pageButtons != null) {
                if (pressed) {
                    startOffset = levelButtonsGroup.transform.position - levelButtonsAnchorPos;
                }

                if (isLevelDraggingEnabled && dragBounceTime > 0.5f) {
                    for (int i = 0; i < pageButtons.Length; i++) {
                        if (pageButtons[i].ProcessInput(pressed, hold, released, screenToRay)) {
                            if (i > crrntPage) {
                                NextLevelPageRight();
                                anchorDistX = levelButtonsGroup.transform.position.x - levelButtonsAnchorPos.x;
                                dragBounceTime = 0f;
                            } else if (i < crrntPage) {
                                NextLevelPageLeft();
                                anchorDistX = levelButtonsGroup.transform.position.x - levelButtonsAnchorPos.x;
                                dragBounceTime = 0f;
                            }
                            break;
                        }
                    }

                    if (buttonBack.ProcessInput(pressed, hold, released, screenToRay)) {
                        // Back From Level Select To World Select

                        main.gameState &= ~Main.GS_MENU_LEVEL;
                        main.gameState |= Main.GS_MENU_WORLD_STORY;
                        DespawnLevelScreen();
                        DespawnSharedElements();
                        Utils.LogWarning("MainMenu.ProcessInput :buttonBack");
                        // Going back to world select shows an interstitial with a 50% chance.
                        float chance = Random.Range(0f, 1f);
                        Utils.LogWarning("MainMenu.ProcessInput :RandomChance:" + chance);
                        if (chance < .5f) {
                            AdsManager.RequestAndDisplayInterstitial(1);
                        }

                        SpawnWorldScreen();

                        AudioManager.inst.PlayGUIExitSfx();
                    } else if (buttonBack.isClickHold && pressed && screenDragInput != null) {
                        screenDragInput.FullReset();
                    }
                }
            }
        }
        return false;
    }

    public void OnUnlimitedLevelSizeSelected() {
        StartCoroutine(GenerateLevel());
    }

    /// <summary>
    /// Shows the waiting indicator and runs the random board generator, which calls
    /// onGenerateLevelFinished when done.
    /// </summary>
    private IEnumerator GenerateLevel() {
        Utils.LogWarning("1-1");
        PopupManager.inst.StartServerCommunication();
        Utils.LogWarning("1-2");
        yield return StartCoroutine(BoardDataManager.RandomBinaryBoardData(this, onGenerateLevelFinished));
    }

    /// <summary>
    /// Leaves the world menu for an unlimited world with game id 0, starting a story or speed game.
    /// </summary>
    public void onGenerateLevelFinished() {
        Utils.LogWarning("1-3");
        DespawnWorldScreen(true);
        DespawnSharedElements();

        main.userInfo.gameId = 0;
		
        // Read before LeaveMenuWithTrace so the choice follows the menu that was open.
        bool isLastStoryMode = main.IsGameState(Main.GS_MENU_WORLD_STORY);

        main.LeaveMenuWithTrace(Main.GS_MENU_WORLD);

        if (isLastStoryMode) {
			main.StartStoryMode();
		} else {
            main.speedModeDuration = main.worldData.speedModeDuration;
            main.StartSpeedMode(main.worldData.levelSchemeId, main.worldData.cubeSchemeId, main.userInfo.tileSpan);
        }
        Hide(0.25f);
        AudioManager.inst.PlayGUIEnterSfx();
        PopupManager.inst.EndServerCommunication();
    }
	
	/// <summary>
	/// Flips a page mid-drag once the centred planet is more than half the threshold from the
	/// screen centre and still moving that way. For example, a 640 screen and threshold 120 flip
	/// right below x 260 when moving left, and left above 380 when moving right.
	/// </summary>
	private void EvaluateWorldPos() {
        float posX = planets[crrntPlanet].transform.position.x;
        if (posX < (Screen.width - pageSnapThreshold) * 0.5f && screenDragInput.diff.x < 0f) {
            NextWorldPageRight();
        } else if (posX > (Screen.width + pageSnapThreshold) * 0.5f && screenDragInput.diff.x > 0f) {
            NextWorldPageLeft();
        }
	}

	private void SetPlanetFrame(int i, int worldId, bool destroyAnim = false, bool fadeIn = false) {
        string planetName = WorldDataManager.WorldData(worldId).name;
        // The animation asset is "Planet" plus the world name up to its first space, so a name
        // "Alpha Beta" gives "PlanetAlpha".
        if (planetName.Contains(" ")) {
			planetName = planetName.Remove(planetName.IndexOf(' '));
		}
        StartCoroutine(SetPlanetFrameAsync(i, planetName, destroyAnim, fadeIn));
    }

    /// <summary>
    /// Same cached load as SetPlanetFrameAsync, for any animated sprite and without the per-slot
    /// check.
    /// </summary>
    public IEnumerator SetPlanetAnimAsync(AnimatedSprite animSprite, string planetName) {
        string assetName = "Planet" + planetName;

        tk2dSpriteAnimation anim;
        // The first request for a name adds a null placeholder and loads the library. Later
        // requests wait until the placeholder is filled or the key is removed, so each library
        // loads once.
        if (!planetsAnim.ContainsKey(assetName)) {
            planetsAnim.Add(assetName, null);

            string bundleName = "Planets/Anim/" + assetName;

            AssetBundleManager.inst.LoadAssetBundleAsync(bundleName);
            while (!AssetBundleManager.inst.IsAssetBundleLoaded(bundleName)) {
                yield return 0;
            }

            AssetBundleManager.inst.RequestAssetAsync(bundleName, assetName);
            while (!AssetBundleManager.inst.IsRequestedAssetReady(bundleName, assetName)) {
                yield return 0;
            }

            anim = planetsAnim[assetName] = AssetBundleManager.inst.Instantiate(bundleName, assetName).
                gameObject.GetComponent<tk2dSpriteAnimation>();
        } else {
            while (planetsAnim.TryGetValue(assetName, out anim) && anim == null) yield return 0;
        }

        animSprite.anim = anim;
        animSprite.Play("default");
    }

    private IEnumerator SetPlanetFrameAsync(int i, string name, bool destroyAnim, bool fadeIn) {
        // Kept so the recycled slot can release the library it used before.
        tk2dSpriteAnimation oldAnim = planets[i].anim;

        string assetName = "Planet" + name;
        // Records the latest request for this slot, which is checked again after the load.
        planetsAnimName[i] = assetName;
        
        // The planet is hidden quickly while loading so its old look does not show.
        if (fadeIn) {
            planets[i].FadeOut(0.01f);
        }

        tk2dSpriteAnimation anim;
        if (!planetsAnim.ContainsKey(assetName)) {
            planetsAnim.Add(assetName, null);

            string bundleName = "Planets/Anim/" + assetName;

            AssetBundleManager.inst.LoadAssetBundleAsync(bundleName);
            while (!AssetBundleManager.inst.IsAssetBundleLoaded(bundleName)) {
                yield return 0;
            }

            AssetBundleManager.inst.RequestAssetAsync(bundleName, assetName);
            while (!AssetBundleManager.inst.IsRequestedAssetReady(bundleName, assetName)) {
                yield return 0;
            }

            anim = planetsAnim[assetName] = AssetBundleManager.inst.Instantiate(bundleName, assetName).
                gameObject.GetComponent<tk2dSpriteAnimation>();
        } else {
            while (planetsAnim.TryGetValue(assetName, out anim) && anim == null) yield return 0;
        }

        // A newer request for this slot arrived during the load, so this one is dropped.
        if (planetsAnimName[i] != assetName) yield break;
        planets[i].anim = anim;
        planets[i].Play("default");

        if (fadeIn) {
            planets[i].FadeIn(0.5f);
        }

        // The previous library is released when it is no longer this slot's. The loop breaks
        // because the dictionary cannot change while it is being iterated.
        if (destroyAnim && oldAnim != anim) {
            foreach (string key in planetsAnim.Keys) {
                if (planetsAnim[key] == oldAnim) {
                    AssetBundleManager.inst.Destroy(oldAnim.transform);
                    planetsAnim.Remove(key);
                    break;
                }
            }
        }
    }

    public void ReceivedMemoryWarning(string msg) {
        Utils.LogWarning(msg);
        if(main.IsGameState(Main.GS_MENU_WORLD))
        {
            Utils.LogWarning("RELEASE WORLD UNUSED ASSETS");
            Resources.UnloadUnusedAssets();
        }
    }
	
	/// <summary>
	/// Advances one world unless already at the last. The right neighbour becomes centred, and the
	/// old left planet is recycled to the right slot for the next world. At the last world it goes
	/// to the left-most slot for worldId - 2 instead, when that world exists. The old centre moves
	/// to the left slot, and the planets reach their new anchors through drag or bounce.
	/// </summary>
	private void NextWorldPageRight() {
		if (worldId < WorldDataManager.worldCount - 1) {
			pageButtons[crrntPage].Play("up");
            // Setting worldId switches the saved world and main.worldData.
            worldId = crrntPage = worldId + 1;
            pageButtons[crrntPage].Play("down");
			
            //Content
            crrntPlanet = (crrntPlanet + 1) % 3;
            // crrntPlanet has stepped to its right neighbour, whose anchor becomes the centre
            // slot.
            planetsAnchor[crrntPlanet] = Background.inst.planetsPrefab[(int)WORLD_POS.CENTER].position * Main.APP_SCALE;
            planetsAnchor[crrntPlanet].y += Main.inst.camera.transform.position.y + adjustY;
            planetsAnchor[crrntPlanet].z = starPosZ;
            SetPlanetFrame(crrntPlanet, worldId);
            UpdateWorldLockState(worldId, planets[crrntPlanet]);

            // For example, going from world 2 to 3 of 5 makes the recycled planet show world 4 on
            // the right, with its old animation released and a fade-in.
            if (worldId + 1 < WorldDataManager.worldCount) {
                int prevPlanet = (crrntPlanet + 1) % 3;
                planetsAnchor[prevPlanet] = Background.inst.planetsPrefab[(int)WORLD_POS.RIGHT].position * Main.APP_SCALE;
                planetsAnchor[prevPlanet].y += Main.inst.camera.transform.position.y + adjustY;
                planetsAnchor[prevPlanet].z = starPosZ;
                SetPlanetFrame(prevPlanet, worldId + 1, true, true);
                UpdateWorldLockState(worldId + 1, planets[prevPlanet]);
            } else if (worldId > 1) {
                // At the last world nothing lies to the right, so the spare planet shows worldId -
                // 2 on the far left, matching the layout spawned for the last world.
                int secPrevPlanet = (crrntPlanet + 1) % 3;
                planetsAnchor[secPrevPlanet] = Background.inst.planetsPrefab[(int)WORLD_POS.LEFT_MOST].position * Main.APP_SCALE;
                planetsAnchor[secPrevPlanet].y += Main.inst.camera.transform.position.y + adjustY;
                planetsAnchor[secPrevPlanet].z = starPosZ;
                SetPlanetFrame(secPrevPlanet, worldId - 2, false, true);
                UpdateWorldLockState(worldId - 2, planets[secPrevPlanet]);
            }

            int oneFowardPlanet = (crrntPlanet + 2) % 3;
            planetsAnchor[oneFowardPlanet] = Background.inst.planetsPrefab[(int)WORLD_POS.LEFT].position * Main.APP_SCALE;
            planetsAnchor[oneFowardPlanet].y += Main.inst.camera.transform.position.y + adjustY;
            planetsAnchor[oneFowardPlanet].z = starPosZ;
            SetPlanetFrame(oneFowardPlanet, worldId - 1);
            UpdateWorldLockState(worldId - 1, planets[oneFowardPlanet]);

            // The drag is rebased so the planets stay where they are while their anchors move.
            startOffset = planets[crrntPlanet].transform.position - planetsAnchor[crrntPlanet];

            screenDragInput.ResetDragDiff();
			
			// The texts fade out now, and the bounce in Update refreshes and fades them in.
			FadeOutTextComponents();

            AudioManager.inst.PlayGUIScrollForth();
        }
    }
    
    /// <summary>
    /// Mirror of NextWorldPageRight. The left neighbour becomes centred, and the spare planet shows
    /// the previous world, or at world 0 shows world 2 on the far right when that world exists.
    /// </summary>
    private void NextWorldPageLeft() {
		if (worldId > 0) {
			pageButtons[crrntPage].Play("up");
            worldId = crrntPage = worldId - 1;
            pageButtons[crrntPage].Play("down");
			
            //Content
            crrntPlanet = (crrntPlanet + 2) % 3;
            planetsAnchor[crrntPlanet] = Background.inst.planetsPrefab[(int)WORLD_POS.CENTER].position * Main.APP_SCALE;
            planetsAnchor[crrntPlanet].y += Main.inst.camera.transform.position.y + adjustY;
            planetsAnchor[crrntPlanet].z = starPosZ;
            SetPlanetFrame(crrntPlanet, worldId);
            UpdateWorldLockState(worldId, planets[crrntPlanet]);

            if (worldId > 0) {
                int prevPlanet = (crrntPlanet + 2) % 3;
                planetsAnchor[prevPlanet] = Background.inst.planetsPrefab[(int)WORLD_POS.LEFT].position * Main.APP_SCALE;
                planetsAnchor[prevPlanet].y += Main.inst.camera.transform.position.y + adjustY;
                planetsAnchor[prevPlanet].z = starPosZ;
                SetPlanetFrame(prevPlanet, worldId - 1, true, true);
                UpdateWorldLockState(worldId - 1, planets[prevPlanet]);
            } else if (worldId < WorldDataManager.worldCount - 2) {
                int secPrevPlanet = (crrntPlanet + 2) % 3;
                planetsAnchor[secPrevPlanet] = Background.inst.planetsPrefab[(int)WORLD_POS.RIGHT_MOST].position * Main.APP_SCALE;
                planetsAnchor[secPrevPlanet].y += Main.inst.camera.transform.position.y + adjustY;
                planetsAnchor[secPrevPlanet].z = starPosZ;
                SetPlanetFrame(secPrevPlanet, worldId + 2, false, true);
                UpdateWorldLockState(worldId + 2, planets[secPrevPlanet]);
			}
            
            int oneBackPlanet = (crrntPlanet + 1) % 3;
            planetsAnchor[oneBackPlanet] = Background.inst.planetsPrefab[(int)WORLD_POS.RIGHT].position * Main.APP_SCALE;
            planetsAnchor[oneBackPlanet].y += Main.inst.camera.transform.position.y + adjustY;
            planetsAnchor[oneBackPlanet].z = starPosZ;
            SetPlanetFrame(oneBackPlanet, worldId + 1);
            UpdateWorldLockState(worldId + 1, planets[oneBackPlanet]);

            startOffset = planets[crrntPlanet].transform.position - planetsAnchor[crrntPlanet];

            screenDragInput.ResetDragDiff();
			
			FadeOutTextComponents();

            AudioManager.inst.PlayGUIScrollBack();
        }
    }

    /// <summary>
    /// Flips when the group is more than 20% of pageDistX from its anchor and still moving that
    /// way. For example, pageDistX 500 flips at 100.
    /// </summary>
    private void EvaluateLevelButtonsPos() {
        float posX = levelButtonsGroup.transform.position.x - levelButtonsAnchorPos.x;
        if (posX < -pageSnapThreshold * 0.5f && screenDragInput.diff.x < 0f) {
            NextLevelPageRight();
        } else if (posX > pageSnapThreshold * 0.5f && screenDragInput.diff.x > 0f) {
            NextLevelPageLeft();
        }
    }

    /// <summary>
    /// Moving right shifts the anchor left by one page, and startOffset keeps the group in place so
    /// the bounce slides it over.
    /// </summary>
    private void NextLevelPageRight() {
        if (crrntPage < levelPageCount - 1) {
            pageButtons[crrntPage].Play("up");
            pageButtons[++crrntPage].Play("down");

            levelButtonsAnchorPos.x -= pageDistX;
            startOffset = levelButtonsGroup.transform.position - levelButtonsAnchorPos;

            screenDragInput.ResetDragDiff();

            AudioManager.inst.PlayGUIScrollForth();
        }
    }

    /// <summary>
    /// Mirror of NextLevelPageRight: the anchor moves right by one page.
    /// </summary>
    private void NextLevelPageLeft() {
        if (crrntPage > 0) {
            pageButtons[crrntPage].Play("up");
            pageButtons[--crrntPage].Play("down");

            levelButtonsAnchorPos.x += pageDistX;
            startOffset = levelButtonsGroup.transform.position - levelButtonsAnchorPos;

            screenDragInput.ResetDragDiff();

            AudioManager.inst.PlayGUIScrollBack();
        }
    }
    private void CheckAndroidBackButton()
    {
        if(Application.platform==RuntimePlatform.Android){
            if(Input.GetKeyDown(KeyCode.Escape)){
          
            }
        }
    }
    /// <summary>
    /// Goes from the credits back to the welcome screen and reopens the options popup. It does
    /// nothing unless the credits are showing.
    /// </summary>
    public void GoBackToOptionMenu()
    {
         if(welcomeScreen==null && buttonBack!=null){ 

            DespawnCreditScreen();
            StartCoroutine(SpawnWelcomeScreen());
            main.gameState |= Main.GS_POPUP_WCS_OPTIONS;
            Utils.LogWarning("MainMenu.CheckAndroidBackButton DeSpawn:Credit");
         }
    }
    public void GoToWelcomeMenu()
    {
        // Same steps as the world screen's back button.
        main.gameState &= ~(Main.GS_MENU_WORLD_SPEED | Main.GS_MENU_WORLD_STORY);
        main.gameState |= Main.GS_MENU_WELCOME;
        DespawnWorldScreen(true);
        StartCoroutine(SpawnWelcomeScreen());
        AudioManager.inst.PlayGUIExitSfx();
        DespawnSharedElements();
        AdsManager.RemoveAdBanner();
    }
    //from level screen to world select when click back
    public void GotoWorldMenu()
    {


        // Same steps as the level screen's back button, including the 50% chance of an
        // interstitial.
        main.gameState &= ~Main.GS_MENU_LEVEL;
        main.gameState |= Main.GS_MENU_WORLD_STORY;
        DespawnLevelScreen();
        DespawnSharedElements();
        Utils.LogWarning("MainMenu.ProcessInput :buttonBack");
        float chance = Random.Range(0f, 1f);
        Utils.LogWarning("MainMenu.ProcessInput :RandomChance:" + chance);
        if (chance < .5f)
        {
            AdsManager.RequestAndDisplayInterstitial(1);
        }

        SpawnWorldScreen();

        AudioManager.inst.PlayGUIExitSfx();
    }
}
