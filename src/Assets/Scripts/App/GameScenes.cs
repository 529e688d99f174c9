using UnityEngine;

// The Unity scenes as code: each method creates a scene's root objects with the game's classes and sets their
// inspector fields (prefabs from Resources), activating each object once its fields are set, in an order where every
// Awake finds what it uses. "Loader" is the boot scene; Loader.Start loads "GameScene" additively.
public class GameScenes {
    public static void Register() {
        Player.RegisterScene("Loader", LoaderScene);
        Player.RegisterScene("GameScene", GameScene);
    }

    public static void LoaderScene() {
        GameObject camera = NewObject("LoaderCamera", new Vector3(0, 0, -10));
        camera.AddComponent<Camera>();
        tk2dCamera loaderCamera = camera.AddComponent<tk2dCamera>();
        camera.SetActive(true);

        GameObject versionControl = NewObject("VersionControl", Vector3.zero);
        versionControl.AddComponent<VersionControl>();
        versionControl.SetActive(true);

        GameObject background = NewObject("LoaderBackground", new Vector3(320, 568, 10));
        background.AddComponent<tk2dSprite>();
        background.SetActive(true);

        GameObject loaderObject = NewObject("Loader", Vector3.zero);
        Loader loader = loaderObject.AddComponent<Loader>();
        loader.background = background.transform;
        loader.loaderCamera = loaderCamera;
        loaderObject.SetActive(true);
    }

    public static void GameScene() {
        GameObject cameraObject = NewObject("Main Camera", new Vector3(0, 0, -10));
        cameraObject.AddComponent<Camera>();
        tk2dCamera camera = cameraObject.AddComponent<tk2dCamera>();
        cameraObject.SetActive(true);

        NewObject("AssetBundleManager", Vector3.zero).AddComponent<AssetBundleManager>().gameObject.SetActive(true);

        AudioManager audio = NewObject("AudioManager", Vector3.zero).AddComponent<AudioManager>();
        audio.cubeSfx = Clips(System.Enum.GetValues(typeof(CUBE_SFX)).Length);
        audio.bgm = Clips(System.Enum.GetValues(typeof(BGM)).Length);
        audio.sfx = Clips(System.Enum.GetValues(typeof(SFX)).Length);
        audio.gameObject.SetActive(true);

        Background background = NewObject("Background", Vector3.zero).AddComponent<Background>();
        background.topPanePrefab = Prefab("TopPane");
        background.bottomPanePrefab = Prefab("BottomPane");
        background.boardMaskPrefab = Prefab("BoardMask");
        background.transitionMaskPrefab = Prefab("TransitionMask");
        background.transitionFillerPrefab = Prefab("TransitionFiller");
        background.mainMenuPrefab = Prefab("MainMenu");
        background.backButtonPrefab = Prefab("BackButton");
        background.storyModeWorldTextPrefab = Prefab("StoryWorldText");
        background.storyModeLevelTextPrefab = Prefab("StoryLevelText");
        background.speedModeTextPrefab = Prefab("SpeedText");
        Transform planets = Prefab("PlanetPositions");
        background.planetsPrefab = new Transform[planets.childCount];
        for (int i = 0; i < planets.childCount; i++)
            background.planetsPrefab[i] = planets.GetChild(i);
        background.pageButtonPrefab = Prefab("PageButton");
        background.levelButtonPrefab = Prefab("LevelButton");
        background.levelButtonGoldAnim = Prefab("LevelButtonGoldAnim");
        background.levelButtonSilverAnim = Prefab("LevelButtonSilverAnim");
        background.levelButtonBronzeAnim = Prefab("LevelButtonBronzeAnim");
        background.gameObject.SetActive(true);

        GUIManager gui = NewObject("GUIManager", Vector3.zero).AddComponent<GUIManager>();
        gui.storyModeGUIPrefab = Prefab("StoryGUI");
        gui.speedModeGUIPrefab = Prefab("SpeedGUI");
        gui.bonusTimePrefab = Prefab("BonusTime");
        gui.gameObject.SetActive(true);

        PopupManager popups = NewObject("PopupManager", Vector3.zero).AddComponent<PopupManager>();
        popups.screenBlockPrefab = Prefab("ScreenBlock");
        popups.miniLoaderPrefab = Prefab("MiniLoader");
        popups.purchaseAnimDefault = Prefab("PurchaseAnimDefault");
        popups.purchaseAnimSales = Prefab("PurchaseAnimSales");
        popups.purchaseAnimAd = Prefab("PurchaseAnimAd");
        popups.purchaseAnimAdSales = Prefab("PurchaseAnimAdSales");
        popups.purchaseAnimFreeOff = Prefab("PurchaseAnimFreeOff");
        popups.gameObject.SetActive(true);

        ComicManager comics = NewObject("ComicManager", Vector3.zero).AddComponent<ComicManager>();
        comics.openingWorld1 = new string[] { "Comics/EarthOpening1", "Comics/EarthOpening2" };
        comics.endingWorld1 = new string[] { "Comics/EarthEnding" };
        comics.openingWorld2 = new string[] { "Comics/MarsOpening" };
        comics.endingWorld2 = new string[] { "Comics/MarsEnding" };
        comics.gameObject.SetActive(true);

        // the house banner's anchor, at the top of the screen once DisplayAd lifts it by the screen height
        DefaultAd defaultAd = NewObject("DefaultAd", new Vector3(320, -50, 30)).AddComponent<DefaultAd>();
        defaultAd.AdBanner320x50 = defaultAd.AdBanner640x100 = defaultAd.AdBanner728x90 = Prefab("AdBanner").gameObject;
        defaultAd.advertisementPrefab = defaultAd.transform;
        defaultAd.gameObject.SetActive(true);
        AdsManager.defaultAd = defaultAd;

        NewObject("BoardManager", Vector3.zero).AddComponent<BoardManager>().gameObject.SetActive(true);

        GameObject drawIndicator = NewObject("DrawIndicator", Vector3.zero);
        drawIndicator.AddComponent<tk2dSprite>();
        drawIndicator.AddComponent<DrawIndicator>();
        drawIndicator.SetActive(true);

        GameObject game = NewObject("Game", Vector3.zero);
        AddChild(game, "TilePool").AddComponent<SpawnPool>().prefabs = new Transform[] { Prefab("Tile") };
        AddChild(game, "TileManager").AddComponent<TileManager>().gridSize = 4;
        CubeManager cubes = AddChild(game, "CubeManager").AddComponent<CubeManager>();
        cubes.cubePrefabs = Prefabs("Cube", (int)ELEMENT.NUM_ELEMENT);
        cubes.fxPrefab = Prefab("CubeFx");
        AddChild(game, "PathManager").AddComponent<PathManager>().pathPrefabs = Prefabs("Path", (int)ELEMENT.NUM_ELEMENT);
        AddChild(game, "PathUnderlayManager").AddComponent<PathUnderlayManager>().pathUnderlayPrefab = Prefab("PathUnderlay");
        game.SetActive(true);

        GameObject mainObject = NewObject("Main", Vector3.zero);
        Main main = mainObject.AddComponent<Main>();
        main.camera = camera;
        main.bgmAudioSource = mainObject.AddComponent<AudioSource>();
        main.guiAudioSource = new AudioSource[4];
        for (int i = 0; i < main.guiAudioSource.Length; i++)
            main.guiAudioSource[i] = mainObject.AddComponent<AudioSource>();
        main.TutorialHilight1 = new Transform[] { Prefab("TutorialHilight1") };
        main.TutorialHilight2 = Prefab("TutorialHilight2");
        mainObject.SetActive(true);
    }

    static GameObject NewObject(string name, Vector3 position) {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        return go;
    }

    static GameObject AddChild(GameObject parent, string name) {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    static Transform Prefab(string path) {
        GameObject prefab = (GameObject)Resources.Load(path);
        return prefab != null ? prefab.transform : null;
    }

    // the same view in every slot, as for the cubes' and paths' colours
    static Transform[] Prefabs(string path, int count) {
        Transform[] prefabs = new Transform[count];
        for (int i = 0; i < count; i++)
            prefabs[i] = Prefab(path);
        return prefabs;
    }

    // blank placeholder clips: there is no sound
    static AudioClip[] Clips(int count) {
        AudioClip[] clips = new AudioClip[count];
        for (int i = 0; i < count; i++)
            clips[i] = new AudioClip();
        return clips;
    }
}
