/*
 * Drives the game's popup layer: each frame, Update reads Main's gameState bit flags and spawns,
 * refreshes or removes popup windows to match them, and native Android alerts serve as the confirm
 * and message dialogs. Popup prefabs load asynchronously from asset bundles, and every spawn
 * callback first calls GetAsyncPopupTransform, which clears _asyncLoading and counts the window
 * into the two-slot popupWindow stack. ProcessInput polls the button references cached from the
 * spawned popup, and its handlers clear state flags so that Update later despawns or replaces the
 * windows. Google Play billing results arrive through event handlers that set _transaction and
 * clear _waitForServerResult, which the purchase coroutines poll. One shared screen block sits
 * behind the topmost popup while popups or server waits need it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;

public class PopupManager : MonoBehaviour
{
	/// <summary>
	/// Singleton reference set in Awake; the object is kept across scene loads, so the same manager
	/// and its event subscriptions stay alive for the whole session.
	/// </summary>
	public static PopupManager inst = null;

	public GUISkin guiSkin;

	/// <summary>
	/// Cached from Main.inst in Start; every gameState read and write here goes through it, so
	/// Update and the handlers depend on Start having run.
	/// </summary>
	private Main main;

	/// <summary>
	/// The single instance is kept in screenBlock and reused; SpawnScreenBlock scales it by
	/// Screen.width/128 and Screen.height/128.
	/// </summary>
	public Transform screenBlockPrefab; // 1x1 black content with alpha
	/// <summary>
	/// Spawned by Update while GS_WAIT_FOR_SERVER is set; the prefab needs a child named Ring with
	/// a Sprite, which Update spins.
	/// </summary>
	public Transform miniLoaderPrefab;

	/// <summary>
	/// Animation sources swapped onto booster buttons: onSpawnedPopupPurchase picks the first four
	/// by each pack's icon type, and CheckFreeButtonStage switches the free video button between
	/// purchaseAnimDefault and purchaseAnimFreeOff.
	/// </summary>
	public Transform	purchaseAnimDefault;
	public Transform	purchaseAnimSales;
	public Transform	purchaseAnimAd;
	public Transform	purchaseAnimAdSales;
	public Transform	purchaseAnimFreeOff;

	/// <summary>
	/// At most one screen block exists; it is created lazily, moved behind the topmost popup and
	/// destroyed when no popup or server wait needs it.
	/// </summary>
	private ClickItem	screenBlock = null;
	/// <summary>
	/// Tutorial highlight instance; while it exists the screen block is on layer 8, and
	/// DespawnHilightMask puts it back on layer 0.
	/// </summary>
	private Transform	hilightMask = null;

	private Sprite miniLoader;
	private Sprite miniLoaderRing;

	/// <summary>
	/// Ring rotation in degrees, reset to 0 for each new loader and lowered by 500 per second.
	/// </summary>
	private float miniLoaderTimer;

	/// <summary>
	/// Gate checked by ProcessInput; PlayStorySummarySequence sets it true when the story summary
	/// starts.
	/// </summary>
	private bool _inputReady = true;

	/// <summary>
	/// Stack of open popups, allocated with two slots on first spawn and dropped by
	/// DespawnAllPopupWindows, so at most two popups can be stacked.
	/// </summary>
	private PopupWindow[] popupWindow;

	/// <summary>
	/// Number of filled popupWindow slots and index of the next free one; Update treats 0 as spawn
	/// the main popup and 1 as only a second, system-level popup may follow.
	/// </summary>
	private int popupCount = 0;
	/// <summary>
	/// True from the first popup spawn until DespawnAllPopupWindows; ProcessInput ignores all input
	/// while it is false.
	/// </summary>
	private bool _active = false;

	/// <summary>
	/// Computed in Start; below the three-inch clamp it reduces to Screen.width/640, so a
	/// 480-pixel-wide screen gives 0.75.
	/// </summary>
	private float	popupScale; // scale to get the size of popup = 640pix x  640pix
	/// <summary>
	/// Screen.dpi, or Device.PPI_IPHONE when the platform reports 0; it also sizes the mini loader.
	/// </summary>
	private float	DPI;

	// active while popup window is spawned
	private Button buttonContinue = null;
	/// <summary>
	/// Each is looked up from the popup now spawned and stays null when that popup lacks the
	/// button; ProcessInput tests only non-null ones and DespawnAllPopupWindows destroys and clears
	/// them.
	/// </summary>
	private Button buttonMenu = null;
	private Button buttonNext = null;
	private Button buttonReset = null;
	private Button buttonOk = null;
	private Button buttonCancel = null;
	private Button buttonBuy = null;
	/// <summary>
	/// Eight size buttons plus the random button at index 8, filled by onSpawnPopupSelectSize;
	/// ProcessInput uses slot 0 to tell whether they exist.
	/// </summary>
	private Button[] buttonSize = new Button[9];
	/// <summary>
	/// Reward node of the story summary; PlayStorySummarySequence waits for this to become null
	/// before granting the hint reward.
	/// </summary>
	private Transform summaryReward = null;

	private Switch switchSound = null;

	/// <summary>
	/// Three star icons; DespawnAllPopupWindows sets them to null, which tells a running summary
	/// sequence to stop.
	/// </summary>
	private Icon[] iconStars = null;
	private MeshRenderer[] starCracks = null;

	// Summary score
	private int		sessionScore;
	/// <summary>
	/// Social buttons, deactivated on both summary popups; the summary sequences play "up" on them
	/// when they are non-null and ProcessInput still checks them.
	/// </summary>
	private Button  buttonFacebook = null;
	private Button  buttonTwitter = null;

	/// <summary>
	/// Set by Update before starting SpawnPopupWhenReady and cleared at its end, so one coroutine
	/// runs per summary spawn even though Update runs every frame.
	/// </summary>
	private bool	_spawningPopup = false;
	/// <summary>
	/// True while a native alert is open on a device; Update returns early while it is set, and
	/// onEtceteraOkCancelPressed clears it.
	/// </summary>
	private bool	_isSystemPopup = false;

	/// <summary>
	/// Screen centre in pixels, captured in Start; screen-block placements add the camera's y and a
	/// z to it.
	/// </summary>
	private Vector3 initPos;
	/// <summary>
	/// True from the start of SpawnPopupWindowAsync until the spawn callback calls
	/// GetAsyncPopupTransform; every async Spawn* method returns early while it is set, so later
	/// Update frames cannot start a second load.
	/// </summary>
	private bool	_asyncLoading = false;

	//===================================
	//		IN APP PURCHASE
	//===================================
	private bool							storeKitActive=false;
	/// <summary>
	/// Set by onHintPurchaseSuccess and read by the purchase coroutines after polling; non-null
	/// means the purchase succeeded, and each coroutine clears it after use.
	/// </summary>
	private GooglePurchase					_transaction = null;
	/// <summary>
	/// Skus from the last successful inventory query, reordered to hold only world products; while
	/// null, the purchase coroutines report that Google Play cannot be reached.
	/// </summary>
	private List<GoogleSkuInfo>				_products = null;
	/// <summary>
	/// Six booster buttons; the first five buy packs indexed the same as boosterPackInfo and
	/// _hintProductList, and the last requests a video ad.
	/// </summary>
	private Button[] 						buttonBuyHints = null;
	/// <summary>
	/// Hint pack ids bought by TryPurchaseProduct and consumed by DoPurchaseHintPack; button index
	/// i uses the id at index i.
	/// </summary>
	private List<string>					_hintProductList;

	/// <summary>
	/// Hints still owed from the story summary; ValidateHintReward adds them once and then zeroes
	/// this.
	/// </summary>
	private int		_hintReward = 0;
	/// <summary>
	/// Decides whether the story summary keeps its reward node.
	/// </summary>
	private bool	_giveReward = false;
	
	//===================================
	//              Twitter
	//===================================
	private bool							twitterActive = false;
	/// <summary>
	/// Text object under the free ad button whose colour CheckFreeButtonStage switches.
	/// </summary>
	private GameObject						freeTextMesh;

	//===================================
	
	private void Awake()
	{
		inst = this;
		
		// Keeps this manager, its coroutines and its store and alert subscriptions alive across
		// scene changes.
		DontDestroyOnLoad (this.gameObject);
		
		_active = false;
	}
	
	/// <summary>
	/// Polled every 0.25 s by TryPurchaseProduct and TryPurchasePlanet; set after a purchase
	/// request and cleared by the purchase, query and failure handlers and by
	/// EndServerCommunication.
	/// </summary>
	private bool _waitForServerResult = false;

	/// <summary>
	/// Runs after Awake once Main.inst exists: works out the popup scale, starts text-to-speech and
	/// starts billing, whose support event leads to InitAndroidStoreKit and the inventory query.
	/// </summary>
	private void Start () {
		main = Main.inst;
		
		// DPI comnpensating code. We dont want graphics to be too small on hi-resolution devices
		// But we dont want them to be too big on low-resolution too
		DPI = Screen.dpi;
		
		// Screen.dpi is 0 when the platform cannot report it; the fixed value keeps the inch
		// calculation from dividing by zero.
		if(DPI == 0)
		{
			DPI = Device.PPI_IPHONE;
		}
		
		// Example: 1080 pixels at 320 dpi is 3.375 inches, which the clamp below cuts to 3.
		float devicePixelsInInches = Screen.width / DPI;

		// Clamp inches to 3 as the graphics are already good at 3 inches
		if(devicePixelsInInches > 3)
		{
			// With the clamp the scale becomes 3 * DPI / 640, so that 1080-pixel, 320-dpi screen
			// gives 1.5; without it the formula is just Screen.width / 640.
			devicePixelsInInches = 3;
		}
		
		// popups are designed to fit perfectly on the screen at 3in devices
		// on smaller devices we need to scale them accordingly
		popupScale = (devicePixelsInInches * DPI / 640f);


		popupCount = 0;

		// For Difference Language Function
		EtceteraAndroid.initTTS();

		// Screen centre in pixels; all screen-block positions are built from it.
		initPos = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
		// Gameobject to be connected and their parameter
		string base64EncodedPublicKey="YOUR_GOOGLE_PLAY_PUBLIC_KEY";
		// Starts billing with the app's public key; support or its absence is reported through the
		// two events subscribed next.
		GoogleIAB.init( base64EncodedPublicKey );

		// When billing is supported, the handler builds the product list and queries inventory.
		GoogleIABManager.billingSupportedEvent += AndroidInAppSupportReady;
		GoogleIABManager.billingNotSupportedEvent += AndroidInAppNotSupport;


		// Starts empty; queryInventorySucceededEvent appends hint pack ids to it.
		_hintProductList = new List<string>();

		Utils.LogWarning ("PopupManager : EtceteraAndroid.initTTS(");
	}

	/// <summary>
	/// Repeats the text-to-speech start done in Start, for callers outside this class.
	/// </summary>
	public void InitEtceteraAndroid()
	{
		EtceteraAndroid.initTTS();
	}

	/// <summary>
	/// Billing-supported handler; on Android only, it starts the product query.
	/// </summary>
	public void AndroidInAppSupportReady()
	{
		if( Application.platform != RuntimePlatform.Android )
			return;
		
		Utils.LogWarning("PopupManager.AndroidInAppSupportReady");
		InitAndroidStoreKit();
	}
	
	public void AndroidInAppNotSupport(string error)
	{
		if( Application.platform != RuntimePlatform.Android )
			return;
		
		Utils.LogWarning("PopupManager.AndroidInAppNotSupport Error : " + error);
	}

	/// <summary>
	/// Builds the lowercase list of product ids to query, all configured ids and then one per world
	/// from index 1, since world 0 contributes no product; the results come back through the two
	/// handlers subscribed at the end.
	/// </summary>
	public void InitAndroidStoreKit()
	{
		if( Application.platform != RuntimePlatform.Android )
			return;
		
		Utils.LogWarning ("=========================");
		Utils.LogWarning ("PopupManager.InitAndroidStoreKit");
		Utils.LogWarning ("=========================");


		// Example: 6 configured ids and 4 worlds give 6 + 4 - 1 = 9 slots, filled by the ids first
		// and then worlds 1 to 3.
		string[] items = new string[GameConfigManager.productIdentifiers.Length + WorldDataManager.worldCount - 1];

		int id = 0;
		
		Utils.LogWarning("PopupManager.InitAndroidStoreKit productIdentifiers:" + items.Length);
		Utils.LogWarning("PopupManager.InitAndroidStoreKit WorldDataManager.worldCount:" + WorldDataManager.worldCount);
		Utils.LogWarning("PopupManager.InitAndroidStoreKit GameConfigManager.productIdentifiers.Length:" + GameConfigManager.productIdentifiers.Length);

		for (int j=0; j<GameConfigManager.productIdentifiers.Length; j++) 
		{
			Utils.LogWarning("PopupManager.InitAndroidStoreKit GameConfigManager.productIdentifiers[" + j + "]:" + GameConfigManager.productIdentifiers[j]);
			Utils.LogWarning("PopupManager.InitAndroidStoreKit id:" + id);
			// Lower-cased so the literal-id comparisons in the handlers match.
			items [id++] = GameConfigManager.productIdentifiers [j].ToString().ToLowerInvariant();
		}
		for (int i=1; i<WorldDataManager.worldCount; i++) 
		{
			Utils.LogWarning("PopupManager.InitAndroidStoreKit WorldDataManager.worldCount[" + i + "]:" + WorldDataManager.WorldData(i).productId);
			Utils.LogWarning("PopupManager.InitAndroidStoreKit id:" + id);

			items [id++] = WorldDataManager.WorldData (i).productId.ToString().ToLowerInvariant();
		}

		// Inventory results are reported asynchronously through the events subscribed just below.
		GoogleIAB.queryInventory( items ); 
		
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
	}

	/// <summary>
	/// Sends the same inventory query again without subscribing handlers; results reach the
	/// handlers that InitAndroidStoreKit attached.
	/// </summary>
	public void QueryAndroidStoreKit()
	{
		Utils.LogWarning ("=========================");
		Utils.LogWarning ("QueryAndroidStoreKit");
		Utils.LogWarning ("=========================");


		string[] items = new string[GameConfigManager.productIdentifiers.Length + WorldDataManager.worldCount - 1];
		int id = 0;
		
		for (int j=0; j<GameConfigManager.productIdentifiers.Length; j++) 
		{
			Utils.LogWarning("GooglePlay.QueryAndroidStoreKit Item: " + GameConfigManager.productIdentifiers [j].ToString().ToLowerInvariant());
			items [id++] = GameConfigManager.productIdentifiers [j].ToString().ToLowerInvariant();
			
		}
		for (int i=1; i<WorldDataManager.worldCount; i++) 
		{
			Utils.LogWarning("GooglePlay.QueryAndroidStoreKit Item: " + WorldDataManager.WorldData (i).productId.ToString().ToLowerInvariant());
			
			items [id++] = WorldDataManager.WorldData (i).productId.ToString().ToLowerInvariant();
		}

		GoogleIAB.queryInventory( items );   
	}

	/// <summary>
	/// Splits the returned skus into hint packs, kept as ids in _hintProductList, and world
	/// products, kept in _products; then consumes any hint pack still owned so it can be bought
	/// again, and releases the wait flag.
	/// </summary>
	private void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
	{
		Utils.LogWarning ("PopupManager GooglePlay.productListReceived total products: " + skus.Count);
		Utils.LogWarning ("PopupManager GooglePlay.productListReceived purchases total products: " + purchases.Count);

		_products = skus;
		// Ordinal sort by product id, which puts world10 before world2; the digit split below
		// corrects that.
		_products.Sort(
			delegate(GoogleSkuInfo p1, GoogleSkuInfo p2)
			{
				return p1.productId.CompareTo(p2.productId);
			}
			);
		
		List<GoogleSkuInfo>	tmpProductListWorld2Digit = new List<GoogleSkuInfo>();
		List<GoogleSkuInfo>	tmpProductListWorld1Digit = new List<GoogleSkuInfo>();

		for (int i=0; i<_products.Count; i++) {
			Utils.LogWarning("PopupManager GooglePlay.productListReceived Product[" + i + "].ProductId : " + _products[i].productId );
			Utils.LogWarning("PopupManager GooglePlay.productListReceived Product[" + i + "].title : " + _products[i].title );
			Utils.LogWarning("PopupManager GooglePlay.productListReceived Product[" + i + "].description : " + _products[i].description );

			// Ids with the hint pack prefix go to the hint list; ids matching neither prefix are
			// dropped, because _products is rebuilt from the world lists only.
			if ( _products[i].productId.ToLowerInvariant().Contains("ppl.unity.lostcubes.hintpack")) 
			{
				Utils.LogWarning("PopupManager  GooglePlay.productListReceived _hintProductList["+i+"].productId : " + _products[i].productId);
				string Productid = string.Empty;
				if(_products[i].productId.ToLowerInvariant() == "ppl.unity.lostcubes.hintpack1") {
					// An exception for hintpack1 that for show Hint UI
					
					
					Utils.LogWarning("GooglePlay.productListReceived _hintProductList["+i+"].productId Change To : " + Productid);
				}
				else {
					Productid = _products[i].productId.ToLowerInvariant();
				}
				_hintProductList.Add(Productid);
			}
			// for World  Represent by ppl.unity.lostcubes.worldXX  -> XX is Number from 00-99
			else if( _products[i].productId.ToLowerInvariant().Contains("ppl.unity.lostcubes.world")) 
			{
				// Takes the text after the 25-character world prefix:
				// "ppl.unity.lostcubes.world12" yields "12" and goes to the two-digit list, while
				// "ppl.unity.lostcubes.world3" yields "3" and goes to the one-digit list.
				string index =_products[i].productId.ToLowerInvariant().Substring(25);
				if(index.Length == 2)
				{
					Utils.LogWarning("PopupManager tmpProductListWorld2Digit[" + i + "].ProductId : " + _products[i].productId );
					tmpProductListWorld2Digit.Add(_products[i]);
				}
				else {
					Utils.LogWarning("PopupManager tmpProductListWorld1Digit[" + i + "].ProductId : " + _products[i].productId );
					tmpProductListWorld1Digit.Add(_products[i]);

				}
			}

		}

		// Sort 1 digit world to front
		_products.Clear();
		
		// One-digit worlds first, then two-digit ones, so world2 precedes world10 while each group
		// keeps its sorted order.
		_products.AddRange (tmpProductListWorld1Digit);
		_products.AddRange (tmpProductListWorld2Digit);

		//We make sure that Restoring doesn't change anything other than the storage so the consumption is actually performed correctly
		for (int i=0; i<purchases.Count; i++) 
		{
			// Only hint packs in the Purchased state are consumed; world purchases are left
			// untouched here.
			if (purchases[i].purchaseState == GooglePurchase.GooglePurchaseState.Purchased) {
				Utils.LogWarning("PopupManager GooglePlay.productListReceived purchases[" + i + "].ProductId : " + purchases[i].productId );
				Utils.LogWarning("PopupManager GooglePlay.productListReceived purchases[" + i + "].purchaseState : " + purchases[i].purchaseState );

				if( purchases[i].productId.Contains("ppl.unity.lostcubes.hintpack") ) 
				{
					Utils.LogWarning("GooglePlay.productListReceived Restore : " +purchases[i].productId);
					GoogleIAB.consumeProduct( purchases[i].productId );
				}
			}
		}
		Utils.LogWarning("GooglePlay.queryInventorySucceededEvent : Complete");
		
		// After sorting, hintpack5 is placed at index 0, so booster button 0 buys hintpack5 and
		// the other buttons follow in id order.
		_hintProductList.Sort ();
		_hintProductList.Insert (0, "ppl.unity.lostcubes.hintpack5");

		// Releases any coroutine that is polling for a result.
		_waitForServerResult = false;
		
		Utils.LogWarning ("GooglePlay.queryInventorySucceededEvent : Complete");
		Debug.Log( "queryInventorySucceededEvent" );
		Prime31.Utils.logObject( purchases );
		Prime31.Utils.logObject( skus );
	}
	
	/// <summary>
	/// Only clears the wait flag, so a failed query leaves _products as it was, or null if no query
	/// has succeeded.
	/// </summary>
	private void queryInventoryFailedEvent( string error )
	{
		_waitForServerResult = false;
		Utils.LogWarning ("GooglePlay.queryInventorySucceededEvent : Fail : " + error);
	}
	

	// Hint Purchase
	private void ActivateHintInAppPurchase (){
		// storeKitActive keeps the handlers from being subscribed twice, since Update calls this
		// on every frame the booster state is set before its popup exists.
		if (!storeKitActive) {
			Utils.LogWarning ("=========================");
			Utils.LogWarning ("ActivateHintInAppPurchase");
			Utils.LogWarning ("=========================");
			
			GoogleIABManager.purchaseSucceededEvent += onHintPurchaseSuccess;
			GoogleIABManager.purchaseFailedEvent += onHintPurchaseFailed;
			GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
			storeKitActive = true;
		}
		
	}

	private void DeactivateHintInAppPurchase (){
		// Called from DespawnAllPopupWindows, so purchase events are only handled while a popup
		// set is open.
		if (storeKitActive) {
			Utils.LogWarning ("===========================");
			Utils.LogWarning ("DeactivateHintInAppPurchase");
			Utils.LogWarning ("===========================");

			GoogleIABManager.purchaseSucceededEvent -= onHintPurchaseSuccess;
			GoogleIABManager.purchaseFailedEvent -= onHintPurchaseFailed;
			GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
			storeKitActive = false;
		}
	}

	/// <summary>
	/// Stores the purchase for the polling coroutine, releases the wait, and logs an analytics
	/// event describing where the purchase happened.
	/// </summary>
	private void onHintPurchaseSuccess( GooglePurchase purchase )
	{
		Utils.LogWarning ("GoogleIABManager.purchaseSuccessful");
		_transaction = purchase;
		_waitForServerResult = false;

		// levelData is indexed by the current gameId, which therefore must be a valid level of the
		// current world.
		LevelData levelData = main.worldData.levelData [Main.inst.userInfo.gameId];
		Dictionary<string, string> flurryparams = new Dictionary<string, string>();
		flurryparams ["UserId"] = SystemInfo.deviceUniqueIdentifier;
		flurryparams ["FirstPurchase"] = (!main.gameConfig.hintPurchased).ToString();
		flurryparams ["GameMode"] = main.IsGameState (Main.GS_STORYMODE) ? "Story" : "Speed";
		// Formatting example: boardId 42 becomes "0042"; worldId 0 with gameId 7 gives Level
		// "01007".
		flurryparams ["BoardId"] = levelData.boardId.ToString("0000");
		flurryparams ["Level"] = (main.worldData.worldId + 1).ToString("00") + Main.inst.userInfo.gameId.ToString("000");
		flurryparams ["World"] = main.worldData.id.ToString();
		flurryparams ["PurchaseId"] = purchase.productId != null? purchase.productId:"null";
		FlurryAndroid.logEvent ("HintPurchase", flurryparams, false);

		// Only this exact id is consumed here; other packs are consumed by DoPurchaseHintPack once
		// their hints are granted.
		if (purchase.productId.ToLowerInvariant() == "ppl.unity.lostcubes.hintpack") 
		{
			Utils.LogWarning("PopupManager.onPurchaseSuccess : Do purchase Back at:" + purchase.productId);
			GoogleIAB.consumeProduct( purchase.productId );
		}
	}

	
	/// <summary>
	/// Clearing the wait lets TryPurchaseProduct leave its loop with _transaction still null, and
	/// EndServerCommunication removes the loader and wait flag.
	/// </summary>
	private void onHintPurchaseFailed( string msg )
	{
		Utils.LogWarning ("PopupManager.onHintPurchaseFailed ");
		Utils.LogWarning ("GoogleIABManager.purchaseFailed:" + msg);
		
		_waitForServerResult = false;
		
		EndServerCommunication();

	}
	
	/// <summary>
	/// Clears the wait flag so a polling coroutine can stop.
	/// </summary>
	private void onHintPurchaseCanceled( string msg )
	{
		Utils.LogError("StoreKitManager.purchaseCancelled:" + msg );
		_waitForServerResult = false;
	}

	private void consumePurchaseFailedEvent( string error )
	{
		Utils.LogWarning( "consumePurchaseFailedEvent: " + error );
	}


	// Twitter Callback handler
	private void ActivateTwitter (){
		// twitterActive stops the handlers from being subscribed again when summary popups spawn
		// more than once.
		if (!twitterActive) {
			TwitterAndroidManager.requestSucceededEvent += onTwitterPostSuccess;
			TwitterAndroidManager.requestFailedEvent += onTwitterPostFailed;
			TwitterAndroidManager.loginDidFailEvent += onTwitterPostFailed;
			twitterActive = true;
		}
		
	}
	
	private void DeactivateTwitter (){
		// Called from DespawnAllPopupWindows only when a Twitter button existed.
		if (twitterActive) {
			TwitterAndroidManager.requestSucceededEvent -= onTwitterPostSuccess;
			TwitterAndroidManager.requestFailedEvent -= onTwitterPostFailed;
			TwitterAndroidManager.loginDidFailEvent -= onTwitterPostFailed;
			twitterActive = false;
		}
	}

	/// <summary>
	/// Success and failure both end the server wait that RequestPostTwitter started.
	/// </summary>
	private void onTwitterPostSuccess(object response){
		Utils.LogWarning("PopupManager.onTwitterPostSuccess ");
		Utils.LogWarning("PopupManager.onTwitterPostSuccess response:" + response.ToString());
		
		EndServerCommunication();

	}
	
	private void onTwitterPostFailed(string msg){
		Utils.LogWarning("PopupManager.onTwitterPostFailed ");
		Utils.LogWarning("PopupManager.onTwitterPostFailed response:" + msg);
		EndServerCommunication();

	}

	/// <summary>
	/// True while at least one popup window is up.
	/// </summary>
	public bool isActive
    {
    	get
    	{
    		return _active;
    	}
    }

	/// <summary>
	/// Chooses the summary for the current mode; on a world's last level or when the ending comic
	/// is due, it first leaves the game screen and waits for the menu background before spawning.
	/// </summary>
	private IEnumerator SpawnPopupWhenReady()
	{
		if (main.IsGameState (Main.GS_STORYMODE)) 
		{
			// While an async load runs, control falls to the plain SpawnPopupStory call, which
			// returns at once through its own _asyncLoading check.
			if (!_asyncLoading && (main.playEndingComic	|| main.userInfo.gameId == main.worldData.levelCount - 1)) {
				
				// last level of a world, we need to exit the gamescreen to refresh buttons, must exit immediately to apply things correctly
				if (main.playEndingComic) {
					main.SoftExitGameScreen (true);
				}
				// wait until the spacescene gets updated
				if (main.playEndingComic) {
					// Polls once per frame until MainMenu has rebuilt its background sprite after
					// the soft exit.
					while (MainMenu.inst.spaceBackgroundSprite == null) {
						yield return 0;
					}
				}
				SpawnPopupStory ();
				main.playEndingComic = ComicManager.inst.ShouldPlayEnding ();
				
			} else {
				SpawnPopupStory ();
			}
		} else if (main.IsGameState (Main.GS_SPEEDMODE)) {
			SpawnPopupSpeed ();
		}
		// Cleared only after the spawn request, so Update cannot start a second coroutine in
		// between.
		_spawningPopup = false;
		yield return 0;
	}

	public bool isSpawningPopup
	{
		get
		{
			return _spawningPopup;
		}
	}

	// Update is called once per frame
	private void Update () {
		// Comics and native alerts suspend all popup handling; the loader is still removed once
		// the server wait ends.
		if ( main.IsGameState(Main.GS_COMIC) || _isSystemPopup ) {
			if( !main.IsGameState(Main.GS_WAIT_FOR_SERVER) && miniLoader != null )
			{
				DestroyObject(miniLoader.gameObject);
				miniLoader = null;
				miniLoaderRing = null;
			}
			return;
		}
		else if ( main.IsGameState(Main.GS_POPUP) )
		{
			// If system popup is destroyed, draw the popupwindow
			if ( popupCount == 0 )
			{
				// With no popup open, the menu-world, welcome and game-screen flags pick the main
				// popup; the spawn is requested on every frame until popupCount rises, and
				// _asyncLoading or _spawningPopup stops duplicates.
				if (main.IsGameState (Main.GS_MENU_WORLD)) {
					if (main.IsGameState (Main.GS_POPUP_WORLD_BUY)) {
						SpawnPopupWorldPurchase ();
					} else if (main.IsGameState (Main.GS_POPUP_WORLD_SIZE)) {
						SpawnPopupSelectSize();
					}
				}

	            else if( main.IsGameState(Main.GS_MENU_WELCOME) )
	            {
	                if( main.IsGameState(Main.GS_POPUP_WCS_OPTIONS) )
	                {	                    
						SpawnPopupOptions();
	                }
					else if(  main.IsGameState(Main.GS_POPUP_WCS_BOOSTER) )
					{
						// The booster popup waits until no server wait is active, so it never
						// opens over a running purchase.
						if(!main.IsGameState(Main.GS_WAIT_FOR_SERVER))
						{
							ActivateHintInAppPurchase();
							SpawnPopupPurchase();	
						}
					}
					else if(  main.IsGameState(Main.GS_POPUP_WCS_EULA) )
					{
						SpawnPopupEULA();
					}
					else if(  main.IsGameState(Main.GS_POPUP_WCS_PRIVACY) )
					{
						SpawnPopupPrivacy();
					}
				}
			

	            else if( main.IsGameState(Main.GS_POPUP_MGS_MENU) )
	            {
	                SpawnPopupPause();
	            }
	            else if( main.IsGameState(Main.GS_POPUP_MGS_SUMMARY) )
	            {
					if(!_spawningPopup)
					{
						_spawningPopup = true;
						// Runs as a coroutine because the summary may first have to leave the game
						// screen and wait.
						base.StartCoroutine(SpawnPopupWhenReady());
					}
	            }
				else if( main.IsGameState(Main.GS_POPUP_MGS_BOOSTER) )
				{
					if(!main.IsGameState(Main.GS_WAIT_FOR_SERVER))
					{
						ActivateHintInAppPurchase();
						SpawnPopupPurchase();
					}
				}
			}
			// there is a popup, but looks like we need to fire up a system popup
			else if(popupCount == 1 )
			{
				// With one popup open, only a confirm alert or the free-button refresh can happen;
				// CheckFreeButtonStage runs every frame while the booster popup is up.
				if ( main.IsGameState(Main.GS_MENU_WELCOME) )
	            {
	                if( main.IsGameState(Main.GS_POPUP_WCS_RESET) )
	                {
						Utils.LogWarning("PopupManager.Update main.IsGameState(Main.GS_POPUP_WCS_RESET)");
						SpawnPopupResetUserData();
	                }
					else if(  main.IsGameState(Main.GS_POPUP_WCS_BOOSTER) )
					{
						CheckFreeButtonStage();
					}
	            }
	            else if ( main.IsGameState(Main.GS_GAMESCREEN) )
	            {
					if( main.IsGameState(Main.GS_POPUP_MGS_BOOSTER) )
					{
						CheckFreeButtonStage();
					}
					else if(main.IsGameState(Main.GS_POPUP_MGS_REVIEW))
					{
						SpawnPopupReview();
					}
	            }

				
			}
		}
		else if( popupCount > 0 )
		{
			// The game state no longer asks for a popup, so every open window is removed.
			DespawnAllPopupWindows();
		}
		// The back button is handled after popup state is settled for this frame.
		CheckAndroidBackButton ();
		
		
		// A loader with a spinning ring shows for as long as the wait flag is set and is destroyed
		// once it clears.
		if( main.IsGameState(Main.GS_WAIT_FOR_SERVER) )
		{
			// loader
			if(miniLoader == null)
			{
				// Centred on the screen relative to the camera, with a z offset of 0.305 from it.
				Vector3 pos = main.camera.transform.position;
				pos.x += Screen.width * 0.5f;
				pos.y += Screen.height * 0.5f;
				pos.z += 0.305f;
				
				// Scales with screen DPI relative to Device.BASE_PPI, times 1.5.
				float scale = DPI * 1.5f/Device.BASE_PPI;
				
				miniLoader = ((Transform)Object.Instantiate(miniLoaderPrefab, pos, Quaternion.identity)).gameObject.GetComponent<Sprite>();	
				miniLoader.Init();
				miniLoader.transform.localScale = new Vector3(scale, scale, 1);
				
				miniLoader.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				miniLoader.FadeIn(1.0f);
				
				miniLoaderRing = miniLoader.gameObject.transform.FindChild("Ring").gameObject.GetComponent<Sprite>();
				miniLoaderRing.Init();			
				miniLoaderRing.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				miniLoaderRing.FadeIn(1.0f);
				
				miniLoaderTimer = 0.0f;
			}
			
			// Falls 500 degrees per second, so the ring turns once every 0.72 s.
			miniLoaderTimer -= Time.deltaTime * 500.0f;
			miniLoaderRing.transform.eulerAngles = new Vector3(0, 0, miniLoaderTimer);
		}
		else
		{
			// loader
			if(miniLoader != null)
			{
				DestroyObject(miniLoader.gameObject);
				miniLoader = null;
				miniLoaderRing = null;
			}
		}
	}
	
	/// <summary>
	/// Synchronous spawn from a prefab reference, using only prefabs[0]: x comes from the prefab
	/// times APP_SCALE, y is the screen centre plus camera y, and a second popup gets a z 1 less
	/// than the first. popupCount is incremented on return.
	/// </summary>
	private Transform SpawnPopupWindow(Transform[] prefabs, bool usePopupScale)
	{
		if(popupWindow == null)
		{
			popupWindow = new PopupWindow[2];
		}
		Transform prefab = prefabs[0];
		Vector3 pos = prefabs[0].position;
		
		pos.x *= Main.APP_SCALE;
		
		// position popup always at the middle of screen
		pos.y = Screen.height/2;
		Vector3 camPos = main.camera.transform.position;
		
		pos.y += camPos.y;
		
		// offset to the next popup
		if(popupCount > 0)
		{
			Vector3 prevPos = popupWindow[popupCount-1].transform.position;
			pos.z = prevPos.z - 1.0f;
		}
		
		popupWindow[popupCount] =((Transform)Object.Instantiate(prefab, pos, Quaternion.identity)).gameObject.GetComponent<PopupWindow>();	
		popupWindow[popupCount].Init();
		popupWindow[popupCount].transform.parent = main.camera.transform;
		
		// Example: a prefab scale of (1, 1, 1) with popupScale 1.5 gives (1.5, 1.5, 1); z is
		// always reset to 1.
		Vector3 scale = prefab.localScale * (usePopupScale? popupScale : (1.0f * Main.APP_SCALE));
		
		scale.z = 1.0f;
		
		popupWindow[popupCount].transform.localScale = scale;
		
		_active = true;
		
		SpawnScreenBlock();
		// SpawnScreenBlock placed it at the camera z; this moves it to the new popup's z plus
		// 0.41.
		screenBlock.transform.position = initPos + new Vector3(0, main.camera.transform.position.y, popupWindow[popupCount].transform.position.z + 0.41f);
		
		
		// Post-increment returns the slot just filled and then counts it.
		return popupWindow[popupCount++].transform;
	}
	
	/// <summary>
	/// Run once SpawnPopupWindowAsync has placed the window; it claims the window through
	/// GetAsyncPopupTransform.
	/// </summary>
	private delegate void onPopupAsyncDone();
	
	/// <summary>
	/// Loads the popup from bundle "Popup/&lt;fileName&gt;" unless a prefab is given, instantiates
	/// it into the next free slot without counting it, then positions, parents and scales it,
	/// starts the planet animation when a WorldAnim child exists, places the screen block and runs
	/// the callback.
	/// </summary>
	private IEnumerator SpawnPopupWindowAsync(string fileName, bool usePopupScale, onPopupAsyncDone callback, Transform prefab = null, string planetName = "")
	{
		_asyncLoading = true;
		
		string assetName = fileName;
		string bundleName = "Popup/" + assetName;
		
		// if we dont have referenced prefab to instantiate, we ask it from assetbundle
		if(prefab == null)
		{		
			// Loads first the bundle and then the asset, polling each once per frame.
			AssetBundleManager.inst.LoadAssetBundleAsync(bundleName, false, 0.75f);
		
			// wait until assetbundle is loaded
			while(!AssetBundleManager.inst.IsAssetBundleLoaded(bundleName))
			{
	        	yield return 0;
			}
		
			AssetBundleManager.inst.RequestAssetAsync(bundleName, assetName);
	
			while(!AssetBundleManager.inst.IsRequestedAssetReady(bundleName, assetName))
			{
	        	yield return 0;
			}
		}
		if(popupWindow == null)
		{
			popupWindow = new PopupWindow[2];
		}
		
		// Screen centre relative to the camera; z is the camera z plus 3 minus popupCount, so a
		// second popup is 1 unit closer to the camera's z than the first.
		Vector3 pos = new Vector3(Screen.width * 0.5f, 
								Screen.height * 0.5f + main.camera.transform.position.y,
								main.camera.transform.position.z + 3.0f - popupCount);
		
		if(prefab == null)
		{
			popupWindow[popupCount] = AssetBundleManager.inst.Instantiate(bundleName, assetName, true).gameObject.GetComponent<PopupWindow>();
		}
		else
		{
			popupWindow[popupCount] = ((Transform)Object.Instantiate(prefab)).gameObject.GetComponent<PopupWindow>();	
		}
		
		popupWindow[popupCount].Init();
		popupWindow[popupCount].transform.position = pos;
		popupWindow[popupCount].transform.parent = main.camera.transform;
		
		// Unlike the synchronous spawn, this multiplies the instance's own scale, not the
		// prefab's.
		Vector3 scale = popupWindow[popupCount].transform.localScale * (usePopupScale? popupScale : Main.APP_SCALE);
		
		scale.z = 1.0f;
		
		popupWindow[popupCount].transform.localScale = scale;
		
		_active = true;

		Transform world = popupWindow[popupCount].transform.FindChild("WorldAnim");
		
		if(world != null)
		{
			AnimatedSprite animSprite = world.GetComponent<AnimatedSprite>();
			if(animSprite != null)
			{
				// The planet name comes from SpawnPopupStory; other popups pass an empty name and
				// a null prefab.
				base.StartCoroutine(MainMenu.inst.SetPlanetAnimAsync(animSprite, planetName));
			}
		}
		
		SpawnScreenBlock();
		screenBlock.transform.position = initPos + new Vector3(0, main.camera.transform.position.y, popupWindow[popupCount].transform.position.z + 0.41f);
		
		// popupCount is still unchanged here; the callback's GetAsyncPopupTransform call counts
		// the window.
		callback();
	}
	
	/// <summary>
	/// Claims the slot filled by SpawnPopupWindowAsync: clears _asyncLoading and returns the window
	/// while moving popupCount past it, so it must run exactly once per async spawn.
	/// </summary>
	public Transform GetAsyncPopupTransform()
	{
		_asyncLoading = false;
		return	popupWindow[popupCount++].transform;
	}
	
	/// <summary>
	/// Creates the block only when none exists, sized to the screen, and on every call moves it to
	/// the screen centre at camera z plus 0.41; callers with a popup reposition it afterwards.
	/// </summary>
	public void SpawnScreenBlock()
	{
		if( screenBlock == null )
		{
			screenBlock = ((Transform)Object.Instantiate(
							screenBlockPrefab, 
							Vector3.zero, 
							Quaternion.identity)).gameObject.GetComponent<ClickItem>();
			screenBlock.Init();
			// Example: a 1080 x 1920 screen gives a scale of 8.4375 x 15.
			screenBlock.transform.localScale = new Vector3(Screen.width/128f, Screen.height/128f, 1);
		}
		
		screenBlock.transform.position = initPos + new Vector3(0, main.camera.transform.position.y, main.camera.transform.position.z + 0.41f);
	}
	
	public void DespawnScreenBlock()
	{
		if( screenBlock != null )
		{
			DestroyObject(screenBlock.gameObject);
			screenBlock = null;
		}
	}
	
	/// <summary>
	/// ID 1 moves the highlight, mask and arrow to the vertical screen centre; other IDs keep the
	/// prefab positions. The screen block stays on layer 8 until DespawnHilightMask.
	/// </summary>
	public void SpawnHilightMask(Transform prefab, int ID)
	{
		SpawnScreenBlock();
		hilightMask = (Transform)Object.Instantiate(prefab, main.camera.transform.position, Quaternion.identity);
		if(ID == 1)
		{
			Transform hilight = hilightMask.FindChild("_Hilight");
			Transform mask = hilightMask.FindChild("_Mask");
			Transform arrow = hilightMask.FindChild("Arrow");
			// Screen centre in design units, pixels divided by APP_SCALE, plus 10: 1920 pixels at
			// APP_SCALE 1.5 gives 650.
			float	y = Screen.height * 0.5f / Main.APP_SCALE;
			y+= 10.0f;
			Vector3	pos = new Vector3(320, y, -19.7f);
			pos.y += main.camera.transform.position.y;
			hilight.position = pos;
			mask.position = pos;
			arrow.position = new Vector3(arrow.position.x, y + main.camera.transform.position.y, arrow.position.z);
		}
		hilightMask.localScale = new Vector3(Main.APP_SCALE, Main.APP_SCALE, 1);
		screenBlock.gameObject.layer = 8;
	}
	
	public void DespawnHilightMask()
	{
		if( hilightMask != null )
		{
			DestroyObject(hilightMask.gameObject);
			hilightMask = null;
		}
		if( screenBlock != null )
		{
			screenBlock.gameObject.layer = 0;
		}
	}
	
	/// <summary>
	/// Sets the wait flag, which stops game logic, popup input and the booster spawn until
	/// EndServerCommunication clears it.
	/// </summary>
	public void StartServerCommunication()
	{
		// this will stop the game logic and all input until the communication is done
		main.gameState |= Main.GS_WAIT_FOR_SERVER;
		
		// No screen block is spawned while the Loader is visible.
		if( Loader.inst == null || !Loader.inst.visible )
			SpawnScreenBlock();
	}

	
	/// <summary>
	/// Also called on resume and by the purchase and Twitter handlers, so it does not rely on a
	/// matching start: it only clears the wait state and fixes the screen block.
	/// </summary>
	public void EndServerCommunication()
	{
		Utils.LogWarning ("PopupManager:EndServerCommunication");
		// With popups open the block stays; ValidateScreenBlock below moves it behind the topmost
		// popup.
		if(popupCount == 0 && screenBlock != null )
		{
			DestroyObject(screenBlock.gameObject);
			Utils.LogWarning ("PopupManager:EndServerCommunication : Destroy");

			screenBlock = null;
		}
		
		// reset the status
		_waitForServerResult = false;
		
		main.gameState &=~ Main.GS_WAIT_FOR_SERVER;
		
		ValidateScreenBlock();
	}
	
	private void SpawnPopupWorldPurchase()
	{
		if(_asyncLoading)
			return;
		
		base.StartCoroutine (SpawnPopupWindowAsync("WorldPurchase", false, onSpawnedPopupWorldPurchase));
	}
	
	/// <summary>
	/// Fills the world purchase popup: with a star requirement it shows the stars still missing;
	/// without one it removes the star texts and shifts the panel, price and buy button up by a
	/// quarter of the buy button's collider height.
	/// </summary>
	private void onSpawnedPopupWorldPurchase()
	{
		Transform popup = GetAsyncPopupTransform();
		
		buttonContinue = popup.FindChild("ButtonClose").gameObject.GetComponent<Button>();
		buttonBuy = popup.FindChild("ButtonBuy").gameObject.GetComponent<Button>();
		
		if(main.worldData.lockStars > 0)
		{
			tk2dTextMesh text;
			
			text = popup.FindChild("TextStars").gameObject.GetComponent<tk2dTextMesh>();
			
			// Example: lockStars 30 with 22 stars earned shows 8.
			text.text = (main.worldData.lockStars - main.userInfo.AllPlanetsUserStars()).ToString();
			text.Commit();
		}
		else
		{
			string[] starObjectNames = {"Text1", "Text2", "Text3", "Star", "TextStars"};
			string[] reframeObjectNames = {"Panel", "TextPrice"};
			
			Transform obj;
			
			for(int i = 0; i < starObjectNames.Length; i++)
			{
				obj = popup.FindChild (starObjectNames[i]);
				if(obj != null)
				{
					DestroyObject(obj.gameObject);
				}
			}
			
			// extents.y is half the collider height, so the shift is a quarter of it.
			float offset = buttonBuy.gameObject.collider.bounds.extents.y * 0.5f;
			Vector3 pos;
			for(int i = 0; i < reframeObjectNames.Length; i++)
			{
				obj = popup.FindChild (reframeObjectNames[i]);
				if(obj != null)
				{
					pos = obj.position;
					pos.y += offset;
					obj.position = pos;
				}
			}
			
			pos = buttonBuy.transform.position;
			pos.y += offset;
			buttonBuy.transform.position = pos;
		}
		
		tk2dTextMesh price = popup.FindChild("TextPrice").gameObject.GetComponent<tk2dTextMesh>();
		
		// Two decimals: lockMoney 2 shows "$2.00", 1.99 shows "$1.99".
		price.text = "$" + main.worldData.lockMoney.ToString("0.00");
		price.Commit();
	}
	
	/// <summary>
	/// One handler for every native alert: OK goes through onOkEndServer and Cancel clears the open
	/// alert's flag. It then unsubscribes itself and clears _isSystemPopup, so each alert
	/// subscribes afresh and Update resumes next frame.
	/// </summary>
	private void onEtceteraOkCancelPressed(string msg)
	{
		if(msg == "OK") 
		{
			Utils.LogWarning("PopupManager:onEtceteraOkCancelPressed");

			if(main.IsGameState(Main.GS_POPUP_MGS_STOPTIME))
				main.gameState &=~ Main.GS_POPUP_MGS_STOPTIME;
			
			onOkEndServer();
		} 
		else if(msg == "Cancel")
		{
			if(main.IsGameState(Main.GS_MENU_WELCOME))
			{
				if(main.IsGameState(Main.GS_POPUP_WCS_RESET))
				{
					main.gameState &=~ Main.GS_POPUP_WCS_RESET;
				}
				else if(main.IsGameState(Main.GS_POPUP_WCS_EULA))
				{
					main.gameState &=~ Main.GS_POPUP_WCS_EULA;
				}
				else if(main.IsGameState(Main.GS_POPUP_WCS_PRIVACY))
				{
					main.gameState &=~ Main.GS_POPUP_WCS_PRIVACY;
				}
			}
			else if(main.IsGameState(Main.GS_GAMESCREEN))
			{
				if(main.IsGameState(Main.GS_POPUP_MGS_REVIEW))
				{
					main.gameState &=~ Main.GS_POPUP_MGS_REVIEW;
					
					// Declining a review restarts the reminder countdown from the configured
					// value.
					main.userInfo.reviewReminderCounter = main.gameConfig.reviewReminder;
					UserInfoManager.Save();
					
					GUIManager.inst.FlurryReportButtonPressed("ReviewScreen", "ButtonCancel");
				}
			}
			
			// Puts GS_POPUP back while a popup window is still open.
			if(popupCount > 0)
				main.gameState |= Main.GS_POPUP;
		}
		// Remove Callback functions in EtceteraAndroidManger
		Utils.LogWarning ("PopupManager:onEtceteraOkCancelPressed RemoveEvent");
		EtceteraAndroidManager.alertButtonClickedEvent -= onEtceteraOkCancelPressed;
		_isSystemPopup = false;

	}
	
	private void SpawnPopupSelectSize()
	{
		if(_asyncLoading)
			return;
		
		base.StartCoroutine (SpawnPopupWindowAsync("SelectSize", false, onSpawnPopupSelectSize));
	}
	
	/// <summary>
	/// Button names come from BOARD_TYPE member names, so i = 0 looks up "ButtonSIZE_8"; slot 8
	/// holds the random button.
	/// </summary>
	private void onSpawnPopupSelectSize()
	{
		
		Transform popup = GetAsyncPopupTransform();
		
		buttonContinue = popup.FindChild("ButtonClose").gameObject.GetComponent<Button>();
		
		for(int i = 0; i < 9; i++)
		{
			if(i < 8)
			{
				buttonSize[i] = popup.FindChild("Button" + ((BOARD_TYPE.SIZE_8 + i)).ToString()).gameObject.GetComponent<Button>();
			}
			else
			{
				buttonSize[i] = popup.FindChild("ButtonRandom").gameObject.GetComponent<Button>();
			}
			
			buttonSize[i].Init();
		}
	}
	
	/// <summary>
	/// Shows the confirm alert; on a device the answer arrives through onEtceteraOkCancelPressed,
	/// while in the editor OK is applied at once and user data is reset without asking.
	/// </summary>
	private void SpawnPopupResetUserData()
	{
		Utils.LogWarning ("PopupManager.SpawnPopupResetUserData");
		EtceteraAndroidManager.alertButtonClickedEvent += onEtceteraOkCancelPressed;
		EtceteraAndroid.showAlert("Confirm User Data Deletion", "Are you sure you want to\ndelete all stars and\nscores earned in the game?\n(Purchases are not affected)", "OK", "Cancel");
		_isSystemPopup = Application.isEditor ? false : true;
		
		if(!_isSystemPopup)
		{
			//Etcetera Not Work in Unity Editor, so in here we need to call callback function for reset 
			onEtceteraOkCancelPressed("OK");
		}
	}
	
	private void SpawnPopupOptions()
	{
		if(_asyncLoading)
			return;
		
		// The options popup is filled in by MainMenu's callback.
		base.StartCoroutine(SpawnPopupWindowAsync("Options", false, MainMenu.inst.onSpawnedPopupOptions));
	}
	
	private void SpawnPopupEULA()
	{
		EtceteraAndroidManager.alertButtonClickedEvent += onEtceteraOkCancelPressed;
		EtceteraAndroid.showAlert("End User Agreement", "Do you want to read the\nEnd User Agreement?", "OK", "Cancel");
		
		_isSystemPopup = Application.isEditor ? false : true;
		
		if(!_isSystemPopup)
		{
			//Etcetera Not Work in Unity Editor, so in here we need to call callback function for reset 
			onEtceteraOkCancelPressed("OK");
		}
	}
	
	private void SpawnPopupPrivacy()
	{
		EtceteraAndroidManager.alertButtonClickedEvent += onEtceteraOkCancelPressed;
		EtceteraAndroid.showAlert("Policy", "Do you want to read the\nPrivacy Policy?", "OK", "Cancel");
		
		_isSystemPopup = Application.isEditor ? false : true;
		
		if(!_isSystemPopup)
		{
			//Etcetera Not Work in Unity Editor, so in here we need to call callback function for reset 
			onEtceteraOkCancelPressed("OK");
		}
	}
	
	/// <summary>
	/// Applies OK for the popup flag that is set, checked in order so only the first match on each
	/// screen is handled; then it finishes a pending server wait when GS_POPUP_END_SERVER is set,
	/// and puts GS_POPUP back while windows remain.
	/// </summary>
	private void onOkEndServer()
	{
		Utils.LogWarning ("PopupManager:onOkEndServer");
		if(main.IsGameState(Main.GS_MENU_WELCOME))
		{
			if(main.IsGameState(Main.GS_POPUP_MGS_MESSAGE))
			{
				main.gameState &=~ Main.GS_POPUP_MGS_MESSAGE;
			}
			else if(main.IsGameState(Main.GS_POPUP_WCS_RESET))
			{
				main.gameState &=~ Main.GS_POPUP_WCS_RESET;
				
				// Replaces the whole user record with defaults.
				main.userInfo = UserInfoManager.ResetToDefault();
			}
			else if(main.IsGameState(Main.GS_POPUP_WCS_EULA))
			{
				Application.OpenURL(Main.URL_EULA);
				
				main.gameState &=~ Main.GS_POPUP_WCS_EULA;
			}
			else if(main.IsGameState(Main.GS_POPUP_WCS_PRIVACY))
			{
				Application.OpenURL(Main.URL_PRIVACY);
				
				main.gameState &=~ Main.GS_POPUP_WCS_PRIVACY;
			}
		}
		else if(main.IsGameState(Main.GS_GAMESCREEN))
		{
			if(main.IsGameState(Main.GS_POPUP_MGS_MESSAGE))
			{
				main.gameState &=~ Main.GS_POPUP_MGS_MESSAGE;
			}
			else if(main.IsGameState(Main.GS_POPUP_MGS_REVIEW))
			{
				main.gameState &=~ Main.GS_POPUP_MGS_REVIEW;
				
				main.userInfo.wroteReview = true;
				
				// An unlimited hint count is left as it is.
				if(main.userInfo.hintCount != UserInfo.UNLIMITED_HINT)
				{
					main.userInfo.hintCount += main.gameConfig.reviewHintReward;
				}
				
				UserInfoManager.Save();
				
				
				
				Utils.LogWarning ("PopupManager:onOkEndServer : Begine Open ReviewWeb = " + Main.URL_REVIEW);
				Application.OpenURL(Main.URL_REVIEW);
				Utils.LogWarning ("PopupManager:onOkEndServer : Begine Open ReviewWeb = " + Main.URL_REVIEW + " DONE");
			}
		}
		
		if(main.IsGameState(Main.GS_POPUP_END_SERVER))
		{
			EndServerCommunication();
			
			// reset the status
			_waitForServerResult = false;
			
			// A world purchase popup stays up after the message, so its GS_POPUP flag is raised
			// again.
			if(main.IsGameState(Main.GS_POPUP_WORLD_BUY))
			{
				main.gameState &=~ Main.GS_POPUP_END_SERVER;
				main.gameState |= Main.GS_POPUP;
			}
			else
			{
				main.gameState &=~ Main.GS_POPUP_END_SERVER;
			}
		}
		if(popupCount > 0)
			main.gameState |= Main.GS_POPUP;
	}
	
	/// <summary>
	/// Shows a one-button alert and sets STOPTIME and, if asked, END_SERVER, then calls
	/// onOkEndServer at once, so END_SERVER is handled immediately while STOPTIME stays set until
	/// the alert's OK reaches onEtceteraOkCancelPressed.
	/// </summary>
	public void SpawnPopupMessage(string msg, bool endServerWhenOk)
	{
		EtceteraAndroidManager.alertButtonClickedEvent += onEtceteraOkCancelPressed;
		EtceteraAndroid.showAlert(string.Empty, msg, "OK");
		
		main.gameState |= Main.GS_POPUP_MGS_STOPTIME;
		
		if(endServerWhenOk)
			main.gameState |= Main.GS_POPUP_END_SERVER;
		
		onOkEndServer();
	}
	
	/// <summary>
	/// Shows the alert without subscribing a handler, so its answer is not handled here.
	/// </summary>
	public void SpawnYesNoPopup(string msg)
	{
		EtceteraAndroid.showAlert(string.Empty, msg, "OK", "Cancel");
	}
	
	/// <summary>
	/// Spawned by Update while one popup is open and the review flag is set; in the editor OK is
	/// applied at once.
	/// </summary>
	public void SpawnPopupReview()
	{
		EtceteraAndroidManager.alertButtonClickedEvent += onEtceteraOkCancelPressed;
		EtceteraAndroid.showAlert("Enjoy our game?", "Give Lost Cubes a\nreview and receive\nx5 hints", "OK", "Cancel");
		
		
		_isSystemPopup = Application.isEditor ? false : true;
		
		
		Utils.LogWarning ("PopupManager:SpawnPopupReview ");
		if(!_isSystemPopup)
		{
			//Etcetera Not Work in Unity Editor, so in here we need to call callback function for reset
			onEtceteraOkCancelPressed("OK");
		}
		
	}
	
	private void SpawnPopupPause()
	{
		if(_asyncLoading)
			return;
		
		base.StartCoroutine(SpawnPopupWindowAsync("Pause", true, onSpawnedPopupPause));
	}
	
	/// <summary>
	/// Fills the pause popup: title with world and level, sound switch state, up to three stars for
	/// regular story levels, and the bottom display that shows the unlimited play count.
	/// </summary>
	private void onSpawnedPopupPause()
	{
		Transform popup = GetAsyncPopupTransform();
		
		buttonContinue = popup.FindChild("ButtonContinue").gameObject.GetComponent<Button>();
		buttonNext = popup.FindChild("ButtonSkip").gameObject.GetComponent<Button>();
		buttonMenu = popup.FindChild("ButtonStageSelect").gameObject.GetComponent<Button>();
		
		switchSound = popup.FindChild("SwitchSound").gameObject.GetComponent<Switch>();
		switchSound.isOn = main.userInfo.soundEnabled;
		
		tk2dTextMesh text = popup.FindChild("TextTitle").gameObject.GetComponent<tk2dTextMesh>();
		
		if(main.IsGameState(Main.GS_STORYMODE))
		{
			if(main.worldData.isUnlimitedLevel)
			{
				text.text = main.worldData.shortName;
			}
			else
			{
				// Example: gameId 4 shows the world name with "005" on the next line.
				text.text = main.worldData.shortName +
					"\n" +
					(main.userInfo.gameId + 1).ToString("000");			
			}
		}
		else if(main.IsGameState(Main.GS_SPEEDMODE))
		{
			text.text = main.worldData.shortName;
		}
		
		text.Commit();
		
		if(main.IsGameState(Main.GS_SPEEDMODE))
		{
			text = popup.FindChild("TextStageSelect").gameObject.GetComponent<tk2dTextMesh>();
			
			text.text = "World Select";
			text.Commit();
		}
		
		// get stars
		iconStars = new Icon[3];
		
		// must be regular story level to be able to show stars
		bool isRegularLevel = main.IsGameState(Main.GS_STORYMODE) && !main.worldData.isUnlimitedLevel;
		for(int i = 0; i < iconStars.Length; i++)
		{
			iconStars[i] = popup.FindChild("IconStar" + (i+1)).gameObject.GetComponent<Icon>();
			
			if(isRegularLevel)
			{
				iconStars[i].Init();
				// Icon i lights when the level has more than i stars: 2 stars light icons 0 and 1.
				iconStars[i].isOn = main.userInfo.currentStoryLevelStars > i;
			}
			else
			{
				// Destroyed and nulled so later code skips them.
				DestroyObject(iconStars[i].gameObject);
				iconStars[i] = null;
			}
		}
		
		// 2 display - unlimited play count / hints
		Transform optionalBottomDisplay = popup.FindChild("UnlimitedWorldNode");
		if(optionalBottomDisplay != null)
		{
			if( isRegularLevel || main.IsGameState(Main.GS_SPEEDMODE) )
			{
				// hide the node so it doesnt get activated by transition
				GUIUtils.CancelDefaultTransitionAndHide(optionalBottomDisplay);
				
				//...except the confirm sprite
				Transform confirmSprite = optionalBottomDisplay.FindChild("ConfirmSprite");
				if( confirmSprite != null )
				{
					Sprite sprite = confirmSprite.gameObject.GetComponent<Sprite>();
					if( sprite != null )
					{
						sprite.Init();
						
						Vector3 pos = sprite.transform.position;
						// Moves the confirm sprite 0.3 further in z.
						pos.z += 0.3f;
						sprite.transform.position = pos;
					}
				}
			}
			else if( main.IsGameState(Main.GS_STORYMODE) )
			{
				Text playcount = optionalBottomDisplay.FindChild("TextUnlimitedCount").gameObject.GetComponent<Text>();
				playcount.Init();
				playcount.text = main.userInfo.currentStoryWorldData.unlimitedWorldCount.ToString();
			}
		}
		
	}
	/// <summary>
	/// Appends a NUMBER node that counts the text up to targetNumber over duration seconds,
	/// starting at once; the node's target x holds the number.
	/// </summary>
	private void SetupRunningNumber(Transition runningNumber, int targetNumber, float duration = 1.0f, string textFormat = "")
	{
		TransitionNode node = runningNumber.AddNode(string.Empty);
		node.type = TRANS_TYPE.NUMBER;
		node.target.x = targetNumber;
		node.startTime = 0;
		node.duration = duration;
		node.textFormat = textFormat;
		runningNumber.CommitNode(node);
	}
	
	private void SpawnPopupSpeed()
	{
		if(_asyncLoading)
			return;
		
		base.StartCoroutine(SpawnPopupWindowAsync("SummarySpeed", true, onSpawnedPopupSpeed));
	}
	
	/// <summary>
	/// Scores the speed run, stores a new high score together with its board count, hides the
	/// social buttons, and starts the count-up and stamp sequence.
	/// </summary>
	private void onSpawnedPopupSpeed()
	{
		Transform popup = GetAsyncPopupTransform();
		
		int highScore = main.userInfo.currentSpeedWorldData.speedModeHighScore;
		// Score is (board type value + 5) * boards cleared * 1000: type 3 with 4 boards gives 8 *
		// 4 * 1000 = 32000, and no boards gives 0.
		sessionScore = (((int)main.worldData.levelData[main.userInfo.gameId].boardType) + 5) * main.speedModeBoardsCleared * 1000;
		// Strictly greater, so matching the old high score does not count as a new one.
		bool bestScore = sessionScore > highScore;
		
		buttonReset = popup.FindChild("ButtonReset").gameObject.GetComponent<Button>();
		buttonMenu = popup.FindChild("ButtonStageSelect").gameObject.GetComponent<Button>();
		
		// 2013-10-08 disable social features
		buttonFacebook = popup.FindChild("ButtonFacebook").gameObject.GetComponent<Button>();
		buttonTwitter = popup.FindChild("ButtonTwitter").gameObject.GetComponent<Button>();
		
		ActivateTwitter();
		
		buttonFacebook.enabled = false;
		buttonTwitter.enabled = false;
		
		GameObject obj = popup.FindChild("ButtonFacebook").gameObject;
		GameObject obj2 = popup.FindChild("ButtonTwitter").gameObject;
		
		obj.active = false;
		obj2.active = false;
		
		tk2dTextMesh text = popup.FindChild("TextSolvedCount").gameObject.GetComponent<tk2dTextMesh>();
		
		text.text = "00";
		text.Commit();
		
		// Duration n / (n + 1): 4 boards count up in 0.8 s and 0 boards in 0 s, so it stays under
		// one second.
		float duration = (float)main.speedModeBoardsCleared / (float)(main.speedModeBoardsCleared + 1);
		SetupRunningNumber(text.gameObject.GetComponent<Transition>(), 
							main.speedModeBoardsCleared, 
							duration,
						    "00");
		
		text = popup.FindChild("TextScore").gameObject.GetComponent<tk2dTextMesh>();
		
		text.text = "0";
		text.Commit();
		
		text = popup.FindChild("TextHighScore").gameObject.GetComponent<tk2dTextMesh>();
		
		Transition highScoreTransition = null;
		float sfxDelay = 0;
		
		Transform Stamp = popup.FindChild("StampHolder").FindChild("Stamp");
		
		// A new best keeps the stamp and plays it later; otherwise the stamp is removed and the
		// high-score text animates instead.
		if(bestScore)
		{        
			main.userInfo.currentSpeedWorldData.speedModeHighScore = sessionScore;
			
			main.userInfo.currentSpeedWorldData.speedModeBoardSolved = main.speedModeBoardsCleared;
			
			highScoreTransition = Stamp.gameObject.GetComponent<Transition>();
			
			// adjust this as per required timing in animation clip
			sfxDelay = 0.25125f;
		}
		else
		{  
			DestroyObject(Stamp.gameObject);
			
			text.text = "High Score: " + highScore.ToString();
			
			highScoreTransition = text.gameObject.GetComponent<Transition>();
		}

		SetupRunningNumber(popup.FindChild("TextScore").gameObject.GetComponent<Transition>(), 
			sessionScore, 
			1);
		
		base.StartCoroutine(PlaySpeedSummarySequence(highScoreTransition, sfxDelay));
		
		AchievementManager.NotifySpeedModeTimeUp(sessionScore);
	}

	/// <summary>
	/// Waits a frame, plays the score loop for the one second the score count-up takes, only when
	/// there is a score, then starts the stamp or high-score effect with its sound, and a second
	/// later raises the social buttons if they still exist.
	/// </summary>
	private IEnumerator PlaySpeedSummarySequence(Transition fxTransition, float sfxDelay)
	{
		yield return 0;
		
		if(sessionScore > 0)
		{
			AudioManager.inst.PlaySummaryScoreLoop();
			yield return new WaitForSeconds(1.0f);
			AudioManager.inst.StopSummaryScoreLoop();
		}
		
		if(fxTransition != null)
		{
			fxTransition.ActivateNode("Start");
			
			if(sfxDelay > 0)
			{
				yield return new WaitForSeconds(sfxDelay);
				
				AudioManager.inst.PlaySummaryStampSfx();
			}
			else
			{
				AudioManager.inst.PlaySummaryHiScoreFade();
			}
		}
		yield return new WaitForSeconds(1.0f);
		if(buttonFacebook != null)
		{
			buttonFacebook.Play("up");
		}
		if(buttonTwitter != null)
		{
			buttonTwitter.Play("up");
		}
	}
	
	/// <summary>
	/// Picks the story summary variant by appending to "SummaryStory": A in the tutorial, B at the
	/// ending with no next world, D at the ending when the next world's unlock reward is unclaimed,
	/// C when a next world is unlocked otherwise. Sets the hint reward and claims and saves reward
	/// flags before the async spawn.
	/// </summary>
	public void SpawnPopupStory()
	{
        // Also waits out hint-crack and tile effects; Update requests the summary again on later
        // frames while its flag stays set.
        if(_asyncLoading || GUIManager.inst.isPlayingHintCrackFx || TileManager.inst.isPlayingTileFx)
			return;
		
		string prefabName = "SummaryStory";

		Transform planet = null;
		
		// A null result selects variant B or no suffix in the branches below.
		WorldData checkNextWorld = main.userInfo.VerifyStoryWorldLockStates();
		
		_hintReward = 0;
		string planetToOpen = string.Empty;
		
		_giveReward = false;
		
        if (main.IsGameState(Main.GS_TUTORIAL))
        {
			prefabName += "A"; // for Tutorial story level
			_giveReward = true;
        }
		else if( main.playEndingComic )
		{
			if(checkNextWorld == null)
			{
				// Example: the ending with no next world spawns "SummaryStoryB".
				prefabName += "B"; // for ending story level
				planetToOpen = main.worldData.shortName;
				_hintReward = main.worldData.hintReward;
				
				// sure give reward when all 5 levels are cleared only
				if (!main.userInfo.currentStoryWorldData.allLevelCompleteRewarded) {
					// Chained assignment: the flag becomes true and _giveReward copies it, so the
					// reward shows only the first time.
					_giveReward = main.userInfo.currentStoryWorldData.allLevelCompleteRewarded = true;
					
					UserInfoManager.Save ();
				}
			}
			else if(!main.userInfo.userWorldData[checkNextWorld.worldId].worldUnlockRewarded)
			{
				prefabName += "D"; // for the first level of a world

				
				planetToOpen = checkNextWorld.shortName;
				// The rewards of both the next world and the finished one are added.
				_hintReward = checkNextWorld.hintReward + main.worldData.hintReward;
				
				
				// sure give reward when all 5 levels are cleared only
				if (!main.userInfo.currentStoryWorldData.allLevelCompleteRewarded) {
					_giveReward = main.userInfo.userWorldData[checkNextWorld.worldId].worldUnlockRewarded = true;
					
					UserInfoManager.Save ();
				}
			}
		}
		// we need to force exit the gamescreen to refresh buttons
		else if(checkNextWorld != null)
		{
			prefabName += "C"; // for the first level of a world
			
			planetToOpen = checkNextWorld.shortName;
			_hintReward = checkNextWorld.hintReward;
			
			// Leaves the game screen now, before the popup loads.
			main.SoftExitGameScreen(false);
			
			if (!main.userInfo.userWorldData[checkNextWorld.worldId].worldUnlockRewarded) {
				_giveReward = main.userInfo.userWorldData[checkNextWorld.worldId].worldUnlockRewarded = true;
				
				UserInfoManager.Save ();
			}
		}
		
		// planet is never assigned, so the prefab always comes from the asset bundle; planetToOpen
		// names the planet animation.
		base.StartCoroutine(SpawnPopupWindowAsync(prefabName, true, onSpawnedPopupStory, planet, planetToOpen));
	}
	
	/// <summary>
	/// Returns null when the child is missing, so summary variants can leave buttons out.
	/// </summary>
	private Button GetButton(Transform parent, string name)
	{
		Transform obj = parent.FindChild(name);
		if(obj != null)
		{
			return	obj.gameObject.GetComponent<Button>();
		}
		return null;
	}
	private tk2dTextMesh GetTextMesh(Transform parent, string name)
	{
		Transform obj = parent.FindChild(name);
		if(obj != null)
		{
			return	obj.gameObject.GetComponent<tk2dTextMesh>();
		}
		return null;
	}
	
	
	/// <summary>
	/// Fills the story summary: scores the run, updates the level high score and unlimited count,
	/// sets up buttons for the tutorial and star count, shows or removes the reward, then starts
	/// the star sequence and saves.
	/// </summary>
	private void onSpawnedPopupStory()
	{
		Transform popup = GetAsyncPopupTransform();
		
		// Counts down to the interstitial ad once per story summary.
		ValidateInterstitial();
		
		int highScore = main.userInfo.currentStoryWorldData.GetStoryLevelHiScore(main.userInfo.gameId);
		
		float minTime = main.worldData.minTime;
		float maxTime = main.worldData.maxTime;
		
		// t is 0 at minTime and 1 at maxTime; only negative values are clamped, so slow runs can
		// push the time score below zero.
		float t = (main.sessionTime - minTime) / (maxTime - minTime);
		if(t < 0)
		{
			t = 0;
		}
		
		// Example: minTime 30, maxTime 90 and sessionTime 60 give t 0.5 and a time score of 25000;
		// with 3 stars the star score adds 50000, for 75000.
		int timeScore = (int)((1.0f - t) * 50000);
		
		int starScore =(main.sessionStars - 1)*25000;
		
		sessionScore = timeScore + starScore;
		
		
		// Floor for slow runs: sessionTime 150 with those limits gives t 2 and a time score of
		// -50000, and with 1 star the total of -50000 is raised to 10.
		if(sessionScore <= 10)
		{
			sessionScore = 10;
		}
		
		bool bestScore = sessionScore > highScore;
		
		if(bestScore)
		{
			main.userInfo.currentStoryWorldData.SetStoryLevelHiScore(main.userInfo.gameId, sessionScore);
		}
		
		if(main.worldData.isUnlimitedLevel)
		{
			// Counts plays of the unlimited level.
			++main.userInfo.currentStoryWorldData.unlimitedWorldCount;
		}
		
		
		buttonNext = GetButton(popup, "ButtonSkip");
		buttonReset = GetButton(popup, "ButtonReset");
		buttonMenu = GetButton(popup, "ButtonStageSelect");
		buttonContinue = GetButton(popup, "ButtonKeepPlay");
		
		
		// Social buttons are deactivated when present; the lookups below still find the inactive
		// children.
		if(popup.FindChild("ButtonFacebook")!= null)
		{
			GameObject obj = popup.FindChild("ButtonFacebook").gameObject;
			obj.active = false;
		}
		if(popup.FindChild("ButtonTwitter")!=null)
		{
			GameObject obj2 = popup.FindChild("ButtonTwitter").gameObject;
			obj2.active = false;
		}
		
		// 2013-10-08 disable social features
		buttonFacebook = GetButton(popup, "ButtonFacebook");
		buttonTwitter = GetButton(popup, "ButtonTwitter");

		if(buttonFacebook != null)
		{
			buttonFacebook.enabled = false;
		}
		if(buttonTwitter != null)
		{
			buttonTwitter.enabled = false;
		}
		
		ActivateTwitter();

		if(buttonFacebook != null)
		{
			buttonFacebook.Init();
			buttonFacebook.Stop();
		}
		if(buttonTwitter != null)
		{
			buttonTwitter.Init();
			buttonTwitter.Stop();
		}

        if (main.IsGameState(Main.GS_TUTORIAL))
        {
			// kill hilight mask
			DespawnHilightMask();
			
            // First tutorial summary: only the next button remains, the tutorial advances to 2,
            // and the reward becomes the first tutorial amount.
            if (main.userInfo.tutorialId == 1)
            {
				// hide reset and main buttons
				if(buttonReset != null)
				{
					DestroyObject(buttonReset.gameObject);
					buttonReset = null;
				}
				if(buttonMenu != null)
				{
					DestroyObject(buttonMenu.gameObject);
					buttonMenu = null;
				}
				if(buttonContinue != null)
				{
					DestroyObject(buttonContinue.gameObject);
					buttonContinue = null;
				}
				main.userInfo.tutorialId = 2;
				UserInfoManager.Save();
				
				_hintReward = main.gameConfig.hintRewardTut1;
            }
            else if (main.userInfo.tutorialId == 2)
            {
                // unlock story world 1
                main.userInfo.tutorialId = -1;
                UserInfoManager.Save();
				
				// Replaces the reward chosen in SpawnPopupStory; the reward node shows it because
				// the tutorial sets _giveReward.
				_hintReward = main.gameConfig.hintRewardTut2;
            }
        }
		
		// get stars
		iconStars = new Icon[3];
		starCracks = new MeshRenderer[3];
		
		for(int i = 0; i < iconStars.Length; i++)
		{
			iconStars[i] = popup.FindChild("IconStar" + (i+1)).gameObject.GetComponent<Icon>();
			iconStars[i].Init();
			
			// Stars start dark and cracks hidden; PlayStorySummarySequence turns them on, one per
			// earned star.
			iconStars[i].Off();
			
			starCracks[i] = popup.FindChild("SpriteCrack" + (i+1)).gameObject.GetComponent<tk2dSprite>().GetComponent<MeshRenderer>();
			starCracks[i].enabled = false;
		}
		
		// Three stars removes keep-playing and fewer removes reset, so exactly one of the two is
		// kept when the prefab has both.
		if(main.sessionStars == 3)
		{
			if(buttonContinue != null)
			{
				DestroyObject(buttonContinue.gameObject);
				buttonContinue = null;
			}
		}
		else
		{
			if(buttonReset != null)
			{
				DestroyObject(buttonReset.gameObject);
				buttonReset = null;
			}
		}
		
		// decide whether to show hints reward
		summaryReward = popup.FindChild("Reward");
		
		if(summaryReward != null)
		{
			// Shows _hintReward; the hints themselves are added only by ValidateHintReward after
			// the reward node is gone.
			if(_giveReward)
			{
				tk2dTextMesh amount = GetTextMesh(summaryReward, "Amount");
				if(amount != null)
				{
					amount.text = _hintReward.ToString();
				}
			}
			else
			{
				DestroyObject(summaryReward.gameObject);
				summaryReward = null;
				
				// get rid of the text too
				Transform txtReward = popup.FindChild("TXT_REWARD");
				if(txtReward != null)
				{
					DestroyObject(txtReward.gameObject);
				}
			}
		}
		
		
		tk2dTextMesh text = GetTextMesh(popup, "TextTitle");
		
		if(text != null)
		{				
			if(main.worldData.isUnlimitedLevel)
			{
				text.text = main.worldData.shortName;
			}
			else
			{
				text.text = main.worldData.shortName +
					"\n" +
						(main.userInfo.gameId + 1).ToString("000");			
			}
			
			text.Commit();
		}
		
		text = GetTextMesh(popup, "TextScore");
		
		if(text != null)
		{	
			text.text = "0";
			text.Commit();
		}
		Transition highScoreTransition = null;
		float sfxDelay = 0;
		
		text = GetTextMesh(popup, "TextHighScore");
		if(text != null)
		{
			// Here the stamp is looked up directly on the popup, while the speed summary uses
			// StampHolder.
			Transform Stamp = popup.FindChild("Stamp");
			
			//Compose High Score
			if( bestScore )
			{
				DestroyObject(text.gameObject);
				
				highScoreTransition = Stamp.gameObject.GetComponent<Transition>();
				
				// adjust this as per required timing in animation clip
				sfxDelay = 0.25125f;
			}
			else
			{
				DestroyObject(Stamp.gameObject);
				
				text.text = "High Score: " + highScore.ToString();
				
				highScoreTransition = text.gameObject.GetComponent<Transition>();
			}  
			
			// The score counts up from 0 over one second, and only when the high-score text
			// exists.
			SetupRunningNumber(popup.FindChild("TextScore").gameObject.GetComponent<Transition>(), 
								sessionScore, 
								1.0f);
		}
		
		Transition transition = popup.gameObject.GetComponent<Transition>();
		
		// 0.275 s is halved inside the sequence, giving 0.1375 s steps.
		base.StartCoroutine(PlayStorySummarySequence(0.275f, transition, highScoreTransition, sfxDelay));

		UserInfoManager.Save();
		
		AchievementManager.NotifyStoryLevelCleared(main.sessionStars,
													sessionScore,
													main.worldData.levelData[main.userInfo.gameId].boardType);
	}

	
	/// <summary>
	/// Points the reward's Translate node at the hint button, keeping its own z, and plays Detach;
	/// without a Transition the reference is simply dropped, so the sequence waiting on it moves
	/// on.
	/// </summary>
	private void DetachSummaryReward()
	{
		if(summaryReward != null)
		{
			// preset translate
			Vector3 position = GUIManager.inst.GetButtonHintPosition();
			position.z = summaryReward.position.z;
			
			Transition transition = summaryReward.gameObject.GetComponent<Transition>();
			if(transition != null)
			{
				TransitionNode node = transition.GetNode("Translate");
				if(node != null)
				{
					node.target = position;
					transition.CommitNode(node);
				}
				
				transition.ActivateNode("Detach");
			}
			else
			{
				summaryReward = null;
			}
		}
	}
	
	
	/// <summary>
	/// For each earned star: wait, light it, shake the popup and play its sound, wait again with up
	/// to 0.05 s jitter, then show its crack. Then plays the high-score effect, detaches the
	/// reward, raises the social buttons, waits for the reward to clear and grants the hints.
	/// </summary>
	private IEnumerator PlayStorySummarySequence(float timeDelay, Transition shakeTransition, Transition fxTransition, float sfxDelay)
	{
        _inputReady = true;
		timeDelay *= 0.5f;
		
		for(int i = 0; i < iconStars.Length; i++)
		{
			if(i < main.sessionStars)
			{
				yield return new WaitForSeconds(timeDelay);
				
				// The popup can be despawned mid-sequence, which nulls these arrays, and the loop
				// then stops.
				if(iconStars == null || iconStars[i] == null)
					break;
				
				iconStars[i].On();
				
				shakeTransition.ActivateNode("Start");
				AudioManager.inst.PlaySummaryStarSfx(i);
			}
			else
			{
				break;
			}
			yield return new WaitForSeconds(timeDelay + Random.Range(0, 0.05f));
			
			if(starCracks == null || starCracks[i] == null)
				break;
			
			starCracks[i].enabled = true;
		}
		
		yield return new WaitForSeconds(0.5f);
		if(fxTransition != null)
		{
			fxTransition.ActivateNode("Start");
			
			yield return new WaitForSeconds(sfxDelay);
			
			if(sfxDelay > 0)
			{
				AudioManager.inst.PlaySummaryStampSfx();
			}
		}
		
		DetachSummaryReward();
		
        // With the stamp, 1 - 0.25125 = 0.74875 s, so the stamp delay and this wait total one
        // second; without it the wait is a full second.
        yield return new WaitForSeconds(1.0f - sfxDelay);
		
        if(buttonFacebook != null)
        {
        	buttonFacebook.Play("up");
        }
        if(buttonTwitter != null)
        {
        	buttonTwitter.Play("up");
        }
        
		// Waits until summaryReward becomes null before granting the reward.
		while(summaryReward != null)
		{
			yield return 0;
		}
		ValidateHintReward();
	}
	
	/// <summary>
	/// Adds the pending reward once and zeroes it, so its callers (the summary sequence, despawn
	/// and the next button) cannot grant it twice; with unlimited hints nothing is added and the
	/// amount stays pending.
	/// </summary>
	private void ValidateHintReward()
	{
		if(_hintReward > 0 && main.userInfo.hintCount != UserInfo.UNLIMITED_HINT)
		{
			main.userInfo.hintCount += _hintReward;
			_hintReward = 0;
			UserInfoManager.Save ();
			GUIManager.inst.UpdateHintAmountDisplay(true);
		}
	}
	
	/// <summary>
	/// Counts down only while no review was written, since the &amp;&amp; skips the decrement
	/// otherwise; a counter of 1 becomes 0 and raises the review flag, which Update turns into the
	/// review alert.
	/// </summary>
	private void ValidateUserReview()
	{
		if(!main.userInfo.wroteReview && --main.userInfo.reviewReminderCounter <= 0)
		{
			main.gameState |= Main.GS_POPUP_MGS_REVIEW;
		}
	}

    /// <summary>
    /// Each story summary lowers the counter; at 0 or below an interstitial is requested and the
    /// counter restarts from the config value, so a value of 3 shows the ad on every third summary.
    /// </summary>
    private void ValidateInterstitial()
    {
        if(--main.userInfo.conclusionInterstitialCounter <= 0)
        {
			AdsManager.RequestAndDisplayInterstitial(3u); // On level success screen - show ad every Main-> gameConfig.XXX times
                  
			main.userInfo.conclusionInterstitialCounter = main.gameConfig.conclusionInterstitial;
			
			UserInfoManager.Save();
        }
    }
	
	private void SpawnPopupPurchase()
	{
		if(_asyncLoading)
			return;
		
		base.StartCoroutine(SpawnPopupWindowAsync("Purchase", true, onSpawnedPopupPurchase));
	}
	
	/// <summary>
	/// Looks up six booster buttons: the first five get an animation by pack icon and a price text
	/// from boosterPackInfo at the same index; the sixth is the free video button, whose text takes
	/// the pack description when one is set.
	/// </summary>
	private void onSpawnedPopupPurchase()
	{
		Transform popup = GetAsyncPopupTransform();
		
		AdsManager.FetchFlurryClip();
		
		buttonBuyHints = new Button[6];
		
		for(int i = 0; i < buttonBuyHints.Length; i++)
		{
			buttonBuyHints[i] = popup.FindChild("ButtonPurchase" + (i+1)).gameObject.GetComponent<Button>();	
			
			// attach correct sprite for ad
			if(i < buttonBuyHints.Length -1)
			{
				// Icon types other than the four listed keep the prefab's animation.
				if(main.gameConfig.boosterPackInfo[i].icon == BoosterPackInfo.ICON_HINT)
				{
					buttonBuyHints[i].transform.gameObject.GetComponent<tk2dAnimatedSprite>().anim = purchaseAnimDefault.GetComponent<tk2dSpriteAnimation>();
				}
				else if(main.gameConfig.boosterPackInfo[i].icon == BoosterPackInfo.ICON_HINT_SALE)
				{
					buttonBuyHints[i].transform.gameObject.GetComponent<tk2dAnimatedSprite>().anim = purchaseAnimSales.GetComponent<tk2dSpriteAnimation>();
				}
				else if(main.gameConfig.boosterPackInfo[i].icon == BoosterPackInfo.ICON_HINT_AD)
				{
					buttonBuyHints[i].transform.gameObject.GetComponent<tk2dAnimatedSprite>().anim = purchaseAnimAd.GetComponent<tk2dSpriteAnimation>();
				}
				else if(main.gameConfig.boosterPackInfo[i].icon == BoosterPackInfo.ICON_HINT_SALE_AD)
				{
					buttonBuyHints[i].transform.gameObject.GetComponent<tk2dAnimatedSprite>().anim = purchaseAnimAdSales.GetComponent<tk2dSpriteAnimation>();
				}				
			}
			
			if(i < buttonBuyHints.Length - 1)
			{
				tk2dTextMesh price = popup.FindChild("TextPrice" + (i+1)).gameObject.GetComponent<tk2dTextMesh>();
				price.text = "$" + main.gameConfig.boosterPackInfo[i].price.ToString();
				price.Commit();
			}
			else
			{
				// last button is free ad button
				// we might want to reset up some texts here
				tk2dTextMesh txt = popup.FindChild("TextFree").gameObject.GetComponent<tk2dTextMesh>();
				
				string	desc = main.gameConfig.boosterPackInfo[i].description;
				if(desc != null && desc != string.Empty)
				{
					txt.text = main.gameConfig.boosterPackInfo[i].description;
					txt.Commit();
				}
				
				freeTextMesh = popup.FindChild("TextFree").gameObject;
			}
		}

		buttonContinue = popup.FindChild("ButtonClose").gameObject.GetComponent<Button>();

	}
	
	/// <summary>
	/// Runs every frame while the booster popup is the only one open, but acts only when the free
	/// button's collider state differs from video availability, so it switches once per change;
	/// available means collider on, default animation and text alpha 0, unavailable means collider
	/// off, off animation and alpha 0.5.
	/// </summary>
	private void CheckFreeButtonStage()
	{
		if(buttonBuyHints != null && buttonBuyHints[buttonBuyHints.Length -1].gameObject.collider.enabled != AdsManager.IsVideoAvailable())
		{
			buttonBuyHints[buttonBuyHints.Length -1].gameObject.collider.enabled = AdsManager.IsVideoAvailable();
			Color color;
			
			if(AdsManager.IsVideoAvailable())
			{
				buttonBuyHints[buttonBuyHints.Length -1].transform.gameObject.GetComponent<tk2dAnimatedSprite>().anim = purchaseAnimDefault.GetComponent<tk2dSpriteAnimation>();
				color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			}
			else
			{
				buttonBuyHints[buttonBuyHints.Length -1].transform.gameObject.GetComponent<tk2dAnimatedSprite>().anim = purchaseAnimFreeOff.GetComponent<tk2dSpriteAnimation>();
				color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
			}
			
			buttonBuyHints[buttonBuyHints.Length -1].transform.gameObject.GetComponent<tk2dAnimatedSprite>().Play();
			if(freeTextMesh != null)
			{
				freeTextMesh.GetComponent<tk2dTextMesh>().color = color;
				freeTextMesh.GetComponent<tk2dTextMesh>().Commit();
			}
		}
	}
	
	
	/// <summary>
	/// Blocks input, waits a frame, requests the hint pack for button id, and polls every 0.25 s
	/// until a billing handler clears the wait; a stored _transaction then grants the pack,
	/// otherwise the block returns behind the topmost popup, and the wait flag is cleared either
	/// way.
	/// </summary>
	private IEnumerator TryPurchaseProduct(int id)
	{
		main.gameState |= Main.GS_WAIT_FOR_SERVER;
		SpawnScreenBlock();
		
		yield return 0;

		if (_products != null) {
			GoogleIAB.purchaseProduct( _hintProductList[id] );
			Utils.LogWarning("TryPurchaseProduct:" + _hintProductList[id]);
			
			_waitForServerResult = true;
		} else {
			Utils.LogError("TryPurchaseProduct failed: _products is null (1) :" + _hintProductList[id]);
			SpawnPopupMessage("Cannot connect to GooglePlay Service", false);
			
			_waitForServerResult = false;
		}

		if (Application.isEditor) {
			if (_products != null) {
				Utils.LogWarning("TryPurchaseProduct Product: )" + _products[id].productId);
				// Editor runs also buy the static test product.
				GoogleIAB.purchaseProduct("android.test.purchased");
				_waitForServerResult = true;
			} else {
				Utils.LogError("TryPurchaseProduct failed: _products is null (1)");
				SpawnPopupMessage("Cannot connect to GooglePlay Service", false);
				
				_waitForServerResult = false;
			}
			while(_waitForServerResult)
			{
				yield return new WaitForSeconds(0.25f);
			}
		} else {
			while(_waitForServerResult)
			{
				yield return new WaitForSeconds(0.25f);
			}
		}

		if(_transaction != null)
		{
			// Successfully Purchase will arrive here
			Utils.LogWarning(_transaction.productId);
			DoPurchaseHintPack(id);

			_transaction = null;
		}
		else
		{
			// Only z comes from the top popup and x is 0, while ValidateScreenBlock starts from
			// initPos.
			screenBlock.transform.position = new Vector3(0, main.camera.transform.position.y,
								                         popupWindow[popupCount - 1].transform.position.z + 0.1f);
		}
		
		// remove loading indicator and unblock the screen
		main.gameState &=~ Main.GS_WAIT_FOR_SERVER;
	}
	
	/// <summary>
	/// Grants the pack at boosterPackInfo[id]: marks the first purchase, removes ads when the pack
	/// says so, sets unlimited hints or adds the count, closes the booster flags, consumes the
	/// product so it can be bought again, and requests an interstitial.
	/// </summary>
	public void DoPurchaseHintPack(int id)
	{
		bool saveConfig = false;
		
		if(!main.gameConfig.hintPurchased)
		{
			main.gameConfig.hintPurchased = true;
			saveConfig = true;
		}
		
		if(main.gameConfig.boosterPackInfo[id].adRemove)
		{
			main.userInfo.adRemoved = true;
			AdsManager.RemoveAdBanner();
			saveConfig = true;
		}
		
		if(saveConfig)
		{
			GameConfigManager.Save();
		}
		
		if(main.gameConfig.boosterPackInfo[id].hintCount == UserInfo.UNLIMITED_HINT)
		{
			main.userInfo.hintCount = UserInfo.UNLIMITED_HINT;
			UserInfoManager.Save ();
			
			MainMenu.inst.onUnlimitHintPurchased();
			
			GUIManager.inst.onUnlimitHintPurchased();	
		}
		else
		{
			if(main.userInfo.hintCount != UserInfo.UNLIMITED_HINT)
			{
				// Packs add to a limited count; once hints are unlimited, further packs add
				// nothing.
				main.userInfo.hintCount += main.gameConfig.boosterPackInfo[id].hintCount;
				
				UserInfoManager.Save ();
			}
			
		}
		
		if(main.IsGameState(Main.GS_MENU_WELCOME))
		{
			main.gameState &=~ Main.GS_POPUP_WCS_BOOSTER;
		}
		else if(main.IsGameState(Main.GS_GAMESCREEN))
		{
			// On the game screen every MGS popup flag is cleared.
			main.gameState &=~ Main.GS_POPUP_MGS_MASK;
		}

		Utils.LogError ("DoPurchaseHintPack Product: )" + main.gameConfig.boosterPackInfo[id].id);
		GoogleIAB.consumeProduct( _hintProductList[id] );
		Utils.LogError ("DoPurchaseHintPack boosterPackInfo Count: " + main.gameConfig.boosterPackInfo[id].hintCount);
		
		GUIManager.inst.UpdateHintAmountDisplay(false);
		
		AdsManager.RequestAndDisplayInterstitial(4u);

	}

	
	
	public void PurchasePlanet()
	{
		base.StartCoroutine(TryPurchasePlanet());
	}
	
	/// <summary>
	/// Same flow as TryPurchaseProduct for the current world's product id; without a product list
	/// no request is made and the coroutine goes straight to the no-transaction branch.
	/// </summary>
	private IEnumerator TryPurchasePlanet()
	{
		main.gameState |= Main.GS_WAIT_FOR_SERVER;
		SpawnScreenBlock();
		
		yield return 0;

		if (this._products != null) {

			if (_products != null) {
				Utils.LogWarning("TryPurchasePlanet:" + main.worldData.productId.ToLowerInvariant());
				Utils.LogWarning("TryPurchasePlanet :GoogleIAB.consumeProduct");
				// Lower-cased to match the ids queried in InitAndroidStoreKit.
				GoogleIAB.purchaseProduct( main.worldData.productId.ToLowerInvariant() );
				_waitForServerResult = true;
			} else {
				Utils.LogError("TryPurchasePlanet failed: _products is null (2)");
				SpawnPopupMessage("Cannot connect to GooglePlay Service", false);
				
				_waitForServerResult = false;
			}

			while(_waitForServerResult)
			{
				yield return new WaitForSeconds(0.25f);
			}
		}
		
		if(_transaction != null)
		{
			// Successfully Purchase will arrive here
			Utils.LogWarning("Transaction Is = "+_transaction.productId);
			// Unlocks the world through MainMenu and closes the purchase popup flag.
			OnWorldPurchased();

			_transaction = null;
		}
		else
		{
			Utils.LogWarning("Transaction Is = NULL");
			screenBlock.transform.position = new Vector3(0, main.camera.transform.position.y,
								                         popupWindow[popupCount - 1].transform.position.z + 0.1f);
		}
		
		// remove loading indicator and unblock the screen
		main.gameState &=~ Main.GS_WAIT_FOR_SERVER;
	}
	
	
	/// <summary>
	/// Keeps the block 0.1 beyond the topmost popup's z, or removes it when no popup is open.
	/// </summary>
	public void ValidateScreenBlock()
	{
		if(popupCount > 0)
		{
			if( screenBlock == null )
			{
				SpawnScreenBlock();
			}
			screenBlock.transform.position = initPos + new Vector3(0, main.camera.transform.position.y,
													popupWindow[popupCount - 1].transform.position.z + 0.1f);
		}
		else
		{
			if( screenBlock != null )
			{
				DestroyObject(screenBlock.gameObject);
				screenBlock = null;
			}
		}
	}
	
	/// <summary>
	/// With two popups, removes the top one and moves the block behind the remaining one; with one
	/// or none, clears everything.
	/// </summary>
	private void DespawnTopMostPopupWindow()
	{
		if(popupCount > 1)
		{
			if( popupWindow[--popupCount] != null )
			{
				// Bundle-spawned windows are destroyed by AssetBundleManager; when it returns
				// false the object is destroyed directly.
				if(!AssetBundleManager.inst.Destroy(popupWindow[popupCount].transform))
				{
					DestroyObject(popupWindow[popupCount].gameObject);
				}
				popupWindow[popupCount] = null;
			}
			
			if( screenBlock != null )
			{
				screenBlock.transform.position = initPos + new Vector3(0, main.camera.transform.position.y,
														popupWindow[popupCount - 1].transform.position.z + 0.1f);
			}
			else
			{
				SpawnScreenBlock();
				screenBlock.transform.position = initPos + new Vector3(0, main.camera.transform.position.y,
													popupWindow[popupCount - 1].transform.position.z + 0.41f);
			}
			
			
		}
		else
		{
			DespawnAllPopupWindows();
		}
	}
	
	/// <summary>
	/// Detaches purchase handlers, destroys every window from the top down after granting any
	/// pending hint reward, destroys all cached popup controls and the screen block, then collects
	/// garbage and unloads unused assets.
	/// </summary>
	private void DespawnAllPopupWindows()
	{
		DeactivateHintInAppPurchase();
		
		if(popupWindow != null)
		{
			while(popupCount > 0)
			{
				if( popupWindow[--popupCount] != null )
				{
                    // Grants the pending reward before the summary is gone, in case its sequence
                    // did not get that far.
                    ValidateHintReward();
					if(summaryReward != null)
					{
						DestroyObject(summaryReward.gameObject);
					}
					if(!AssetBundleManager.inst.Destroy(popupWindow[popupCount].transform))
					{
						DestroyObject(popupWindow[popupCount].gameObject);
					}
					popupWindow[popupCount] = null;
				}
			}
		}
		// The next spawn allocates a fresh two-slot array.
		popupWindow = null;
		
		_active = false; 
		
		if( buttonContinue != null )
		{
			DestroyObject(buttonContinue.gameObject);
			buttonContinue = null;
		}
		if( buttonMenu != null )
		{
			DestroyObject(buttonMenu.gameObject);
			buttonMenu = null;
		}
		if( buttonNext != null )
		{
			DestroyObject(buttonNext.gameObject);
			buttonNext = null;
		}
		if( buttonReset != null )
		{
			DestroyObject(buttonReset.gameObject);
			buttonReset = null;
		}
		
		if( switchSound != null )
		{
			DestroyObject(switchSound.gameObject);
			switchSound = null;
		}
		
		if( buttonOk != null )
		{
			DestroyObject(buttonOk.gameObject);
			buttonOk = null;
		}
		
		if( buttonCancel != null )
		{
			DestroyObject(buttonCancel.gameObject);
			buttonCancel = null;
		}
		
		if( buttonBuy != null )
		{
			DestroyObject(buttonBuy.gameObject);
			buttonBuy = null;
		}
		
		if( buttonFacebook != null )
		{
			DestroyObject(buttonFacebook.gameObject);
			buttonFacebook = null;
		}
		if( buttonTwitter != null )
		{
			DestroyObject(buttonTwitter.gameObject);
			buttonTwitter = null;
			// Twitter handlers are detached only when a Twitter button existed.
			DeactivateTwitter ();
		}

		if (freeTextMesh != null) {
			freeTextMesh = null;
		}
		
		if(iconStars != null)
		{
			for(int i = 0; i < iconStars.Length; i++)
			{
				if(iconStars[i] != null)
				{
					DestroyObject(iconStars[i].gameObject);
					iconStars[i] = null;
				}
			}
			
			iconStars = null;
		}
		
		if(starCracks != null)
		{
			for(int i = 0; i < starCracks.Length; i++)
			{
				if(starCracks[i] != null)
				{
					DestroyObject(starCracks[i].gameObject);
					starCracks[i] = null;
				}
			}
			
			starCracks = null;
		}
		
		if( screenBlock != null )
		{
			DestroyObject(screenBlock.gameObject);
			screenBlock = null;
		}
		
		if(buttonBuyHints != null)
		{
			for(int i = 0; i < buttonBuyHints.Length; i++)
			{
				if(buttonBuyHints[i] != null)
				{
					DestroyObject(buttonBuyHints[i].gameObject);
					buttonBuyHints[i] = null;
				}
			}
			
			buttonBuyHints = null;
		}
		
		// Frees memory held by the destroyed popups and their bundle assets.
		Utils.GCCollect();
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// From the summary it first runs the review countdown and waits a frame; from the pause menu
	/// it unlocks the next level. It then waits while the review alert is up, grants story hints,
	/// and either returns to the menu after a world's last regular level or clears the popup flags
	/// and starts the scene transition.
	/// </summary>
	private IEnumerator ProcessPopupButtonNext()
	{
		if(main.IsGameState(Main.GS_POPUP_MGS_SUMMARY))
		{
			ValidateUserReview();
			
			yield return 0;
			
			GUIManager.inst.FlurryReportButtonPressed("ConclusionScreen", "ButtonSkipLevel");
		}
		else
		{
			GUIManager.inst.FlurryReportButtonPressed("MGS", "ButtonSkipLevel");
			
			main.UnlockNextStoryLevel();
		}
		
		// wait for review popup to be seen
		while(main.IsGameState(Main.GS_POPUP_MGS_REVIEW))
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		if(main.IsGameState (Main.GS_STORYMODE))
		{
			ValidateHintReward();
		}
		
		// Example: with 5 levels, gameId 4 is the last; with no ending comic in a regular world
		// this goes to the menu.
		if(main.IsGameState (Main.GS_STORYMODE) &&
			main.userInfo.gameId == main.worldData.levelCount - 1 &&
			!main.playEndingComic &&
			!main.worldData.isUnlimitedLevel)
		{
			main.GotoMenu();
		}
		else
		{
			main.gameState &=~ Main.GS_POPUP_MGS_MASK;
			
			Background.inst.StartSceneTransition();
		}
	}
	
	
	/// <summary>
	/// Returns true when a popup control used the input; OK and Cancel buttons, when present, are
	/// handled alone, otherwise every control is tested against the same ray, and the flags changed
	/// here let Update despawn or replace windows next frame.
	/// </summary>
	public bool ProcessInput(bool pressed, bool hold, bool released, Vector2 inputPosition)
	{
		// Ignored while no popup is up, during a server wait, or before input is marked ready.
		if( !_active || 
			main.IsGameState(Main.GS_WAIT_FOR_SERVER) ||
			!_inputReady )
			return false;
		
		Ray ray = new Ray();
		bool used = false;
		
		// One ray from the screen point is shared by every button test.
		ray = main.camera.camera.ScreenPointToRay (new Vector3(inputPosition.x , inputPosition.y, 0));
		
		if( buttonOk != null || buttonCancel != null )
		{
			if( buttonOk != null && buttonOk.ProcessInput(pressed, hold, released, ray) )
			{
				onOkEndServer();
				
				return true;
			}
			
			if( buttonCancel != null && buttonCancel.ProcessInput(pressed, hold, released, ray) )
			{
				used = true;
				
				if(main.IsGameState(Main.GS_MENU_WELCOME))
				{
					if(main.IsGameState(Main.GS_POPUP_WCS_RESET))
					{
						main.gameState &=~ Main.GS_POPUP_WCS_RESET;
					}
					else if(main.IsGameState(Main.GS_POPUP_WCS_EULA))
					{
						main.gameState &=~ Main.GS_POPUP_WCS_EULA;
					}
					else if(main.IsGameState(Main.GS_POPUP_WCS_PRIVACY))
					{
						main.gameState &=~ Main.GS_POPUP_WCS_PRIVACY;
					}
				}
				else if(main.IsGameState(Main.GS_GAMESCREEN))
				{
					if(main.IsGameState(Main.GS_POPUP_MGS_REVIEW))
					{
						main.gameState &=~ Main.GS_POPUP_MGS_REVIEW;
						
						main.userInfo.reviewReminderCounter = main.gameConfig.reviewReminder;
						UserInfoManager.Save ();
						
						GUIManager.inst.FlurryReportButtonPressed("ReviewScreen", "ButtonCancel");
					}
				}
				
				// GS_POPUP is kept only when a popup stays under the one being closed.
				if(popupCount > 1)
					main.gameState |= Main.GS_POPUP;
				
				DespawnTopMostPopupWindow();
				
				return true;
			}
			return false;
		}
		
		
		
		if( buttonContinue != null && buttonContinue.ProcessInput(pressed, hold, released, ray) )
		{
			if (main.IsGameState(Main.GS_GAMESCREEN))
			{
				if(main.IsGameState(Main.GS_POPUP_MGS_SUMMARY))
				{
					GUIManager.inst.FlurryReportButtonPressed("ConclusionScreen", "ButtonKeepPlaying");
					
					// Keep playing clears every MGS popup flag and marks the level as continued.
					main.gameState |= Main.GS_KEEP_PLAY;
					main.gameState &=~ Main.GS_POPUP_MGS_MASK;
					
					AchievementManager.NotifyStoryLevelReset();
				}
				else if(main.IsGameState(Main.GS_POPUP_MGS_BOOSTER))
				{
					main.gameState &=~ Main.GS_POPUP_MGS_BOOSTER;
				}
				else
				{
					GUIManager.inst.FlurryReportButtonPressed("MGS", "ButtonKeepPlaying");
					
					main.gameState &=~ Main.GS_POPUP_MGS_MENU;
				}
			}
			else if (main.IsGameState(Main.GS_MENU_WELCOME))
			{
				if(main.IsGameState(Main.GS_POPUP_WCS_BOOSTER))
				{
					main.gameState &=~ Main.GS_POPUP_WCS_BOOSTER;
				}
			}
			else if ( main.IsGameState(Main.GS_MENU_WORLD) )
			{
				if(main.IsGameState(Main.GS_POPUP_WORLD_SIZE))
				{
					main.gameState &=~ Main.GS_POPUP_WORLD_SIZE;
				}
				else
				{
					main.gameState &=~ Main.GS_POPUP_WORLD_BUY;
				}
			}	
			
			used = true;
		}
		
		if( buttonNext != null && buttonNext.ProcessInput(pressed, hold, released, ray) )
		{
			base.StartCoroutine(ProcessPopupButtonNext());
			used = true;
		}
		
		if( buttonReset != null && buttonReset.ProcessInput(pressed, hold, released, ray) )
		{
			if( main.IsGameState (Main.GS_POPUP_MGS_SUMMARY) )
			{
				GUIManager.inst.FlurryReportButtonPressed("ConclusionScreen", "ButtonReset");
			}
			// Popup flags are cleared only when Reset succeeds.
			if( main.Reset(main.userInfo.tileSpan, true) )
			{
				main.gameState &=~ Main.GS_POPUP_MGS_MASK;
			}
			
			if ( main.IsGameState (Main.GS_STORYMODE) )
			{
				AchievementManager.NotifyStoryLevelReset();
			}
			
			used = true;
		}
		
		if( switchSound != null && switchSound.ProcessInput(pressed, hold, released, ray) )
		{
			main.SwitchSound(switchSound.isOn);
			used = true;
		}
		
		if( buttonMenu != null && buttonMenu.ProcessInput(pressed, hold, released, ray) )
		{
			base.StartCoroutine(ProcessPopupButtonMenu());
			used = true;
		}
		
		if( buttonBuyHints != null )
		{
			for(int i = 0; i < buttonBuyHints.Length; i++) 
			{
				// Indices 0 to 4 buy packs; index 5 requests a video, and a refusal raises the
				// message flag.
				if(buttonBuyHints[i].ProcessInput(pressed, hold, released, ray))
				{
					// if not a free hand, purchase 
					if(i < buttonBuyHints.Length - 1)
					{
						base.StartCoroutine(TryPurchaseProduct(i));
					}
					// process a video ad
					else
					{
						if( !AdsManager.RequestVideo() )
						{
							main.gameState |= Main.GS_POPUP_MGS_MESSAGE;
						}
					}
					
					used = true;
				}
			}
		}
		
		if( buttonBuy != null && buttonBuy.ProcessInput(pressed, hold, released, ray) )
		{
			Utils.LogWarning ("PopupManager.ProcessInput : BuyWorld");
			base.StartCoroutine(TryPurchasePlanet());		
		}

		if(buttonFacebook != null && buttonFacebook.ProcessInput(pressed, hold, released, ray))
		{
			if(main.IsGameState (Main.GS_STORYMODE))
			{
				if(main.worldData.isUnlimitedLevel)
				{
					SocialManager.FacebookShowPostStoryUnlimitedDialog(sessionScore, main.worldData.shortName);
				}
				else
				{
					SocialManager.FacebookShowPostStoryDialog(sessionScore, main.worldData.shortName, (main.userInfo.gameId + 1));
				}
			}
			else
			{
				SocialManager.FacebookShowPostSpeedDialog(main.userInfo.currentSpeedWorldData.speedModeBoardSolved, sessionScore, main.worldData.shortName);
			}
		}
		
		if(buttonTwitter != null && buttonTwitter.ProcessInput(pressed, hold, released, ray))
		{
			if(main.IsGameState (Main.GS_STORYMODE))
			{
				if(main.worldData.isUnlimitedLevel)
				{
					SocialManager.TwitterPostStoryUnlimitedUpdate(sessionScore, main.worldData.shortName);
				}
				else
				{
					SocialManager.TwitterPostStoryUpdate(sessionScore, main.worldData.shortName, (main.userInfo.gameId + 1));
				}
			}
			else
			{
				SocialManager.TwitterPostSpeedUpdate(main.userInfo.currentSpeedWorldData.speedModeBoardSolved, sessionScore, main.worldData.shortName);
			}
			
			// Blocks input until a Twitter callback ends the wait.
			base.StartCoroutine(RequestPostTwitter());
		}
		
		// Slot 0 is non-null only once the size popup has been spawned.
		if(buttonSize[0] != null)
		{
			for(int i = 0; i < buttonSize.Length; i++)
			{
				if(buttonSize[i].ProcessInput(pressed, hold, released, ray))
				{
					used = true;
					
					BOARD_TYPE this_size = BOARD_TYPE.SIZE_8 + i;
					
					main.randomSize = this_size == BOARD_TYPE.SIZE_13;
					// Example: the first button gives selectedSize 5, the eighth 12 and the random
					// button 13; randomSize is set for the index that reaches SIZE_13.
					main.selectedSize = i + 5;
					
					MainMenu.inst.OnUnlimitedLevelSizeSelected();
					break;
				}
			}
		}
		
		return used;
	}
	
	private void OnWorldPurchased()
	{
		Utils.LogWarning ("PopupManager.OnWorldPurchased :"+ _transaction.productId);
		MainMenu.inst.OnWorldPurchased();
		main.gameState &=~ Main.GS_POPUP_WORLD_BUY;
	}
	
	/// <summary>
	/// Sets the wait flag and screen block; onTwitterPostSuccess or onTwitterPostFailed ends the
	/// wait.
	/// </summary>
	private IEnumerator RequestPostTwitter()
	{
		main.gameState |= Main.GS_WAIT_FOR_SERVER;
		SpawnScreenBlock();
		
		yield return 0;
	}
	
	/// <summary>
	/// From the summary it runs the review countdown and waits a frame so Update can show the
	/// alert, then waits for the review flag to clear before going to the menu.
	/// </summary>
	private IEnumerator ProcessPopupButtonMenu()
	{
		if(main.IsGameState (Main.GS_POPUP_MGS_SUMMARY))
		{
			ValidateUserReview();
			
			yield return 0;
		}
		
		// wait for review popup to be seen
		while(main.IsGameState(Main.GS_POPUP_MGS_REVIEW))
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		main.GotoMenu();
	}
	
	/// <summary>
	/// On resume, ends any server wait so the loader and wait flag from before backgrounding are
	/// cleared; main is null if this runs before Start.
	/// </summary>
	void OnApplicationPause( bool pause )
	{
		if( !pause )
		{
			Utils.LogWarning("PopupManager.OnApplicationPause : False");
			if( main != null )
			{
				EndServerCommunication();
			}
		}
		else 
		{
			Utils.LogWarning("PopupManager.OnApplicationPause : True");
		}
	}

	// Add Intercept for Android Back Button Event
	private void CheckAndroidBackButton()
	{
		// Escape with a popup open does nothing on the welcome screen; on the game screen it
		// dismisses the review prompt and restarts its reminder, or leaves the summary for the
		// menu; on other screens it is ignored.
		if(Application.platform != RuntimePlatform.Android)
			return;
		if( Input.GetKeyDown(KeyCode.Escape) && popupCount > 0)
		{
			if( main.IsGameState( Main.GS_MENU_WELCOME ) )
			{
				// We don't not back to otherhere
				Utils.LogWarning ("PopupManager.CheckAndroidBackButton :main.IsGameState(Main.GS_MENU_WELCOME)");
				return;

			}
			else if( main.IsGameState( Main.GS_GAMESCREEN ) )
			{
				if(main.IsGameState (Main.GS_POPUP_MGS_REVIEW))
				{
					main.gameState &=~ Main.GS_POPUP_MGS_REVIEW;
					
					main.userInfo.reviewReminderCounter = main.gameConfig.reviewReminder;
					UserInfoManager.Save ();
				}
				// When Result display , We will just back to LevelSelect
				else if (main.IsGameState (Main.GS_POPUP_MGS_SUMMARY))
				{
					Utils.LogWarning ("PopupManager.CheckAndroidBackButton :Main.GS_POPUP_MGS_SUMMARY");
					UserInfoManager.Save();
					base.StartCoroutine(ProcessPopupButtonMenu());
					return;

				}
			}
			else
			{
				return;
			}
		}
	}

	public int GetPopupCount()
	{
		return popupCount;
	}

	/// <summary>
	/// Same path as the summary's menu button, including the review check.
	/// </summary>
	public void GotoLevelSelect()
	{
		base.StartCoroutine(ProcessPopupButtonMenu());
	}
}
