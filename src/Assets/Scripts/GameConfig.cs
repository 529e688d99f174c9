/*
 * Defines the tunable game settings, which are the booster-pack store entries plus ad, review and
 * hint numbers, along with a static manager that chooses, saves and exposes a single GameConfig.
 * Init takes debug defaults, the user XML, or the app-bundle XML when updates are flagged or the
 * user copy is missing or invalid. It saves the result and then copies the ids of the first five
 * packs into productIdentifiers. A config counts as valid when every pack has a non-null id,
 * description and icon.
 */
using UnityEngine;

public class BoosterPackInfo
{
    public static string ICON_HINT = "hint";
    public static string ICON_HINT_AD = "hintAd";
    public static string ICON_HINT_SALE = "hintSale";
    public static string ICON_HINT_SALE_AD = "hintSaleAd";

    public string id;
    public string description;
    public int hintCount;
    public float price;
    public string icon;
    public bool adRemove;

    /// <summary>
    /// Only null fails this check, so an empty string such as pack 5's id still counts as valid.
    /// </summary>
    public bool isValid { get { return id != null && description != null && icon != null; } }
}

public class GameConfig
{
	/// <summary>
	/// Sizes boosterPackInfo, and one less than this sizes productIdentifiers.
	/// </summary>
	public static int BOOSTER_PACK_COUNT = 6;

	public bool showInterstitial;
    public bool hintPurchased;
    /// <summary>
    /// Slots are null until DebugGenerateDefault or deserialization fills them.
    /// </summary>
    public BoosterPackInfo[] boosterPackInfo = new BoosterPackInfo[BOOSTER_PACK_COUNT];
    public int reviewHintReward = 10;
    public float changeInterstitialWelcome = 0.5f;
    public float changeInterstitialWorld = 0.5f;
    public float changeInterstitialSpeed = 0.5f;
    public int conclusionInterstitial = 9;
    public int reviewReminder = 45;
    public float hintFxTimeout = 6;
    public int hintRewardTut1 = 1;
    public int hintRewardTut2 = 3;

    public void DebugGenerateDefault()
    {
        // Every slot is allocated before any fields are assigned below.
        for (int i = 0; i < BOOSTER_PACK_COUNT; i++)
        {
            boosterPackInfo[i] = new BoosterPackInfo();
        }
        boosterPackInfo[0].id = "com.example.lostcubes.HintPack1";
        boosterPackInfo[0].description = "+3";
        boosterPackInfo[0].hintCount = 3;
        boosterPackInfo[0].price = 0.99f;
        boosterPackInfo[0].icon = BoosterPackInfo.ICON_HINT;
        boosterPackInfo[0].adRemove = false;
        boosterPackInfo[1].id = "com.example.lostcubes.HintPack2";
        boosterPackInfo[1].description = "+9";
        boosterPackInfo[1].hintCount = 9;
        boosterPackInfo[1].price = 2.99f;
        boosterPackInfo[1].icon = BoosterPackInfo.ICON_HINT;
        boosterPackInfo[1].adRemove = false;
        boosterPackInfo[2].id = "com.example.lostcubes.HintPack3";
        boosterPackInfo[2].description = "+20";
        boosterPackInfo[2].hintCount = 20;
        boosterPackInfo[2].price = 4.99f;
        boosterPackInfo[2].icon = BoosterPackInfo.ICON_HINT_SALE;
        boosterPackInfo[2].adRemove = false;
        boosterPackInfo[3].id = "com.example.lostcubes.HintPack4";
        boosterPackInfo[3].description = "+99";
        boosterPackInfo[3].hintCount = 99;
        boosterPackInfo[3].price = 29.99f;
        boosterPackInfo[3].icon = BoosterPackInfo.ICON_HINT_SALE;
        boosterPackInfo[3].adRemove = false;
        boosterPackInfo[4].id = "com.example.lostcubes.HintUnlimit";
        boosterPackInfo[4].description = "";
        // -666 is the same value as UserInfo.UNLIMITED_HINT.
        boosterPackInfo[4].hintCount = -666;
        boosterPackInfo[4].price = 99.99f;
        boosterPackInfo[4].icon = BoosterPackInfo.ICON_HINT;
        boosterPackInfo[4].adRemove = false;
        // The last pack has an empty id and falls outside the productIdentifiers range.
        boosterPackInfo[5].id = "";
        boosterPackInfo[5].description = "FREE HINTS";
        boosterPackInfo[5].hintCount = 0;
        boosterPackInfo[5].price = 0.0f;
        boosterPackInfo[5].icon = BoosterPackInfo.ICON_HINT;
        boosterPackInfo[5].adRemove = false;
    }

    public bool isValid
    {
        get
        {
            // Assumes every slot is non-null; a null slot throws here instead of returning false.
            for (int i = 0; i < BOOSTER_PACK_COUNT; i++)
            {
                if (!boosterPackInfo[i].isValid)
                    return false;
            }
            return true;
        }
    }
}

public class GameConfigManager
{
    /// <summary>
    /// Load and ResetToDefault replace this instance, so references taken before Init may point to
    /// an older object.
    /// </summary>
    public static GameConfig gameConfig = new GameConfig();

    /// <summary>
    /// Five entries: the last booster pack, index 5, is left out.
    /// </summary>
    public static string[] productIdentifiers = new string[GameConfig.BOOSTER_PACK_COUNT - 1];

    public static GameConfig Init()
    {
		if (Main.debugGenerateAllData)
		{
			DebugGenerateDefault();
			Save();
		}
		else
		{
			// Short-circuit: a pending update skips Load and resets straight from the bundle.
			if (VersionControl.inst.hasNewUpdates || !Load())
			{
				ResetToDefault();
				Save();
			}
		}
        // Runs after every path; with the generated defaults these are the four HintPack ids and
        // HintUnlimit.
        for (int i = 0; i < GameConfig.BOOSTER_PACK_COUNT - 1; i++)
        {
            productIdentifiers[i] = gameConfig.boosterPackInfo[i].id;
        }
        return gameConfig;
    }

    static void DebugGenerateDefault()
    {
        Utils.LogWarning("Debug generate default game config");
        gameConfig.DebugGenerateDefault();
    }

    public static void Save()
    {
        // Serialize and save to User folder
        string xmlSerialization = XML.SerializeObject(gameConfig, "GameConfig");
        XML.CreateUserXML("GameConfig.xml", xmlSerialization);
    }

    static bool Load()
    {
        string xmlSerialization = XML.LoadUserXML("GameConfig.xml");
        if (xmlSerialization != "")
        {
            // Deserialize to initialize data structure
            gameConfig = XML.DeserializeObject(xmlSerialization, "GameConfig") as GameConfig;
            // gameConfig is assigned even when invalid, and Init then replaces it from the bundle.
            return gameConfig != null && gameConfig.isValid;
        }
        else
        {
            return false;
        }
    }

    static void ResetToDefault()
    {
        Utils.LogWarning("Reset game config to default");
        string xmlSerialization = XML.LoadAppBundleXML("GameConfig.xml");
        // An empty bundle file leaves gameConfig as it was, which may be the copy Load just
        // rejected.
        if (xmlSerialization != "")
        {
            // Deserialize to initialize data structure
            gameConfig = XML.DeserializeObject(xmlSerialization, "GameConfig") as GameConfig;
        }
    }
}
