/*
 * Holds the player's saved progress and settings, plus a static manager that reads and writes them
 * as UserInfo.xml. Each story level's progress is packed into one uint: bit 0 is the unlock flag,
 * bits 1–2 hold stars and bits 3 and up hold the high score. These values are mirrored into a
 * semicolon-separated string for XML; every setter rebuilds that string, and Init parses it after
 * loading. UserInfo keeps one UserWorldData per world, reached through WorldDataManager.WorldMap,
 * and adds stars across worlds to unlock more. UserInfoManager writes only after Load succeeds or
 * defaults have been built.
 */
using UnityEngine;
using System.Xml.Serialization;

public class UserWorldData
{
    /// <summary>
    /// Bit 0 set means the level is unlocked.
    /// </summary>
    private static uint LEVEL_LOCK_MASK = (1u << 0);
    /// <summary>
    /// Bits 1–2 hold a star count from 0 to 3.
    /// </summary>
    private static uint LEVEL_STAR_MASK = (0x3u << 1);
    /// <summary>
    /// Bits 3–31 form the 29-bit high-score field.
    /// </summary>
    private static uint LEVEL_HISCORE_MASK = ~(LEVEL_LOCK_MASK | LEVEL_STAR_MASK);

    public bool unlocked;
	public bool paid;
    /// <summary>
    /// The only serialized form of the level data, since XmlSerializer skips the private array
    /// below.
    /// </summary>
    public string storyModeLevelData; // raw data for XML serialization
    public int speedModeBoardSolved;
    public int speedModeHighScore;
    public bool allLevelCompleteRewarded;
    public bool worldUnlockRewarded;
    public int unlimitedWorldCount;

    private int _totalUserStars;
    private int _totalGoldCubes;
    /// <summary>
    /// Dirty flag for the cached star and gold-cube totals.
    /// </summary>
    private bool _starsUpdateNeeded;
    private uint[] _storyModeLevelData = new uint[WorldData.MAX_WORLD_GAMEBOARD]; // [29:hi-score][2:star][1:lock]

    /// <summary>
    /// Parses the raw string back into the bit-packed array. For example "5;1" gives level 0 = 101b
    /// (unlocked, 2 stars, score 0) and level 1 unlocked, with the rest zeroed. An empty string
    /// splits into one empty entry, which uint.Parse rejects with a FormatException.
    /// </summary>
    public void Init()
    {
        // A null string leaves the array as constructed, with every level zero.
        if (storyModeLevelData != null)
        {
            string[] levels = storyModeLevelData.Split(';');
            for (int i = 0; i < levels.Length; i++)
            {
                _storyModeLevelData[i] = uint.Parse(levels[i]);
            }
            for (int i = levels.Length; i < WorldData.MAX_WORLD_GAMEBOARD; i++)
            {
                _storyModeLevelData[i] = 0;
            }
        }
        // Forces the next total read to rescan.
        _starsUpdateNeeded = true;
    }

    /// <summary>
    /// Clears only level bits, board count and star total; flags such as unlocked or paid and the
    /// raw string are not touched here.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < WorldData.MAX_WORLD_GAMEBOARD; i++)
        {
            _storyModeLevelData[i] = 0;
        }
        speedModeBoardSolved = 0;
        _totalUserStars = 0;
        _starsUpdateNeeded = false;
    }

    /// <summary>
    /// Writes entries only for the leading run of unlocked levels and stops at the first locked
    /// one. With levels 0–1 unlocked and level 2 locked you get "a;b", and any data past that point
    /// is not serialized.
    /// </summary>
    public void UpdateRawData()
    {
        storyModeLevelData = "";
        for (int i = 0; i < WorldData.MAX_WORLD_GAMEBOARD; i++)
        {
            if (IsStoryLevelUnlocked(i))
            {
                // The loop stops at the first locked level, so i > 0 here always follows an entry
                // that was already written.
                if (i > 0) storyModeLevelData += ";";
                storyModeLevelData += _storyModeLevelData[i].ToString();
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// After Reset, unlocking level 0 leaves the raw string as "1".
    /// </summary>
    public void DebugGenerateDefault()
    {
        Reset();
        SetStoryLevelUnlocked(0, true);
    }
	
	[XmlIgnore]
	public int totalUserStars
	{
		get
		{
			UpdateTotalStars();
			return _totalUserStars;
		}
	}
	
	[XmlIgnore]
	public int totalGoldCubes
	{
		get
		{
			UpdateTotalStars();
			return _totalGoldCubes;
		}
	}
	
	/// <summary>
	/// Rescans only when marked dirty, and covers the same leading run of unlocked levels that
	/// UpdateRawData serializes.
	/// </summary>
	void UpdateTotalStars()
	{
		if (_starsUpdateNeeded)
		{
			_totalUserStars = 0;
			_totalGoldCubes = 0;
			for (int i = 0; i < _storyModeLevelData.Length && IsStoryLevelUnlocked(i); i++)
			{
				int stars = GetStoryLevelStars(i);
				_totalUserStars += stars;
				// Three stars is the most the 2-bit field holds, and each such level counts as one
				// gold cube.
				if (stars == 3)
					_totalGoldCubes += 1;
			}
			_starsUpdateNeeded = false;
		}
	}
	
	// STORY MODE
	public bool IsStoryLevelUnlocked(int levelId)
    {
        // Example: a value of 5 (101b) is unlocked.
        return (_storyModeLevelData[levelId] & LEVEL_LOCK_MASK) == LEVEL_LOCK_MASK;
    }
	
	/// <summary>
	/// Cleared means at least one star.
	/// </summary>
	public bool IsStoryLevelCleared(int levelId)
	{
		return GetStoryLevelStars(levelId) > 0;
	}	
    
    public void SetStoryLevelUnlocked(int levelId, bool levelUnlocked)
    {
        _storyModeLevelData[levelId] &= ~LEVEL_LOCK_MASK; // Clear
        if (levelUnlocked)
            _storyModeLevelData[levelId] |= LEVEL_LOCK_MASK; // Set bit 0
        UpdateRawData();
    }
	
	[XmlIgnore]
	public int totalStoryClearedLevels
	{
		get
		{
			int cnt = 0;
			// The bound comes from Main.inst.worldData, not from the world this object belongs to.
			for (int i = 0; i < Main.inst.worldData.levelCount; i++)
			{
				if (IsStoryLevelCleared(i))
					cnt++;
			}
			return cnt;
		}
	}

    public int GetStoryLevelStars(int levelId)
    {
        return (int)((_storyModeLevelData[levelId] & LEVEL_STAR_MASK) >> 1);
    }

    public void SetStoryLevelStars(int levelId, int levelStars)
    {
        _storyModeLevelData[levelId] &= ~LEVEL_STAR_MASK; // Clear
        // levelStars is not masked, so it must stay within 0–3; larger values would set high-score
        // bits.
        _storyModeLevelData[levelId] |= (uint)(levelStars << 1); // Set bit 1..2
        _starsUpdateNeeded = true;
        UpdateRawData();
    }

    public int GetStoryLevelHiScore(int levelId)
    {
        // Example: a packed value of 805 (100·8 + 2·2 + 1) gives a high score of 100.
        return (int)((_storyModeLevelData[levelId] & LEVEL_HISCORE_MASK) >> 3);
    }

    public void SetStoryLevelHiScore(int levelId, int levelScore)
    {
        _storyModeLevelData[levelId] &= ~LEVEL_HISCORE_MASK; // Clear
        // Only scores 0 to 536,870,911 (29 bits) come back intact; higher bits are shifted out.
        _storyModeLevelData[levelId] |= (uint)(levelScore << 3);
        UpdateRawData();
    }
}

public class UserInfo
{
	public static int MAX_WORLD_COUNT = 99;
	/// <summary>
	/// Sentinel hint count meaning unlimited, matching the HintUnlimit pack's hintCount in
	/// GameConfig.
	/// </summary>
	public static int UNLIMITED_HINT = -666;

    // public data
    public string worldId;
    public int gameId;
    public int levelSchemeId; // index to level scheme data
    public BOARD_TYPE boardType;
    public int boardId;
    public int cubeSchemeId; // index to cube scheme data
    public string storyWorldId;
    public string speedWorldId;
    public int hintCount;
    public int tutorialId;
	public float speedModeDuration = Main.SPEED_MODE_30;
	public bool soundEnabled = true;
    public bool wroteReview;
    public int reviewReminderCounter;
    public int conclusionInterstitialCounter;
	public bool adRemoved;
	public bool sendNewToken;
    public bool sendDeviceId;

    // public achievement data
    public uint achievementStoryMode;
    public uint achievementSpeedMode;
    public uint achievementReplay;
    public uint achievementConsecutive;
    public uint achievementUnlock;
	
	/// <summary>
	/// Has 99 slots by default; deserialization may replace it with an array of the stored length.
	/// </summary>
	public UserWorldData[] userWorldData = new UserWorldData[MAX_WORLD_COUNT];
    /// <summary>
    /// Grows the array to worldCount if needed, then gives each empty slot fresh data and parses
    /// existing slots. Slots are indexed directly here, not through WorldMap.
    /// </summary>
    public void Init()
    {
		if (userWorldData.Length < WorldDataManager.worldCount)
		{
			// Migration, create extra world data
			UserWorldData[] currUserWorldData = userWorldData;
			// Example: with 8 stored worlds and a worldCount of 10, slots 0–7 are copied and slots
			// 8–9 stay null until the loop below fills them.
			userWorldData = new UserWorldData[WorldDataManager.worldCount];
			for (int i = 0; i < currUserWorldData.Length; i++)
			{
				userWorldData[i] = currUserWorldData[i];
			}
		}
		
		for (int i = 0; i < WorldDataManager.worldCount; i++)
		{
			if (userWorldData[i] == null)
            {
                userWorldData[i] = new UserWorldData();
                userWorldData[i].DebugGenerateDefault();
                // Only world index 0 starts unlocked.
                userWorldData[i].unlocked = (i == 0);
                userWorldData[i].SetStoryLevelUnlocked(0, true);
            }
            else
                userWorldData[i].Init();
		}
    }

    public void DebugGenerateDefault()
    {
        // The "WORLD<n>" form is what the *IdInt properties parse.
        worldId = "WORLD1";
        gameId = 0;
        levelSchemeId = 0;
        boardType = BOARD_TYPE.SIZE_5;
        boardId = 0;
        cubeSchemeId = 0;
		speedModeDuration = Main.SPEED_MODE_30;
		soundEnabled = true;
		storyWorldId = "WORLD1";	
		speedWorldId = "WORLD1";

        // story mode board data
		for (int i = 0; i < WorldDataManager.worldCount; i++)
		{
            // Overwrites every world entry below worldCount.
            userWorldData[i] = new UserWorldData();
			userWorldData[i].DebugGenerateDefault();
			userWorldData[i].unlocked = (i == 0);
			userWorldData[i].SetStoryLevelUnlocked(0, true);
		}
    }

    [XmlIgnore]
    public int worldIdInt { get { return int.Parse(worldId.Substring(5)) - 1; } }

    [XmlIgnore]
    public int speedWorldIdInt { get { return int.Parse(speedWorldId.Substring(5)) - 1; } }

    [XmlIgnore]
    public int storyWorldIdInt { get { return int.Parse(storyWorldId.Substring(5)) - 1; } }

    [XmlIgnore]
    public int tileSpan { get { return ((int)boardType + 5); } }

    [XmlIgnore]
    public bool isValid
    {
        get
        {
            // An empty raw string still passes; only a missing world or a null string fails.
            for (int i = 0; i < WorldDataManager.worldCount; i++)
            {
                if (userWorldData[i] == null || userWorldData[i].storyModeLevelData == null)
                    return false;
            }
            return true;
        }
    }
	
	[XmlIgnore]
	public UserWorldData currentSpeedWorldData
	{
		get
		{
			return UserWorldData(speedWorldIdInt);
		}
	}
	
	[XmlIgnore]
	public UserWorldData currentStoryWorldData
	{
		get
		{
			return UserWorldData(storyWorldIdInt);
		}
	}
	
	[XmlIgnore]
	public int currentStoryLevelStars
	{
		get
		{
			// gameId serves as the level index within the current story world.
			return UserWorldData(storyWorldIdInt).GetStoryLevelStars(gameId);
		}
		set
		{
			UserWorldData(storyWorldIdInt).SetStoryLevelStars(gameId, value);
		}
	}
	
	public int AllPlanetsUserStars()
	{
		int totalStars = 0;
		for (int i = 0; i < WorldDataManager.worldCount; i++)
		{
			totalStars += UserWorldData(i).totalUserStars;
		}
		return totalStars;
	}
	
	public int AllPlanetsGoldCubes()
	{
		int totalGoldCubes = 0;
		for (int i = 0; i < WorldDataManager.worldCount; i++)
		{
			totalGoldCubes += UserWorldData(i).totalGoldCubes;
		}
		return totalGoldCubes;
	}	
	
	/// <summary>
	/// Unlocks at most one world per call: the first locked world, in index order, whose nonzero
	/// lockStars threshold the total stars meet. A lockStars of 0 is never unlocked here.
	/// </summary>
	public WorldData VerifyStoryWorldLockStates() // Return world to unlock
	{
		for (int i = 0; i < WorldDataManager.worldCount; i++)
		{
			if (!UserWorldData(i).unlocked && WorldDataManager.WorldData(i).lockStars > 0 && AllPlanetsUserStars() >= WorldDataManager.WorldData(i).lockStars)
			{
				UserWorldData(i).unlocked = true;
				AchievementManager.NotifyWorldUnlocked(i);
				return WorldDataManager.WorldData(i);
			}
		}
		return null;
	}
	
	/// <summary>
	/// Every access through this method maps the id with WorldDataManager.WorldMap before indexing.
	/// </summary>
	public UserWorldData UserWorldData(int id)
	{
		return userWorldData[WorldDataManager.WorldMap(id)];
	}
}

public class UserInfoManager
{
    /// <summary>
    /// Starts as an empty UserInfo with no world data until Init replaces or fills it.
    /// </summary>
    static UserInfo userInfo = new UserInfo();
	/// <summary>
	/// Gate for Save, so nothing is written before data has been loaded or built.
	/// </summary>
	static bool isDataReady = false;
    
    public static UserInfo Init()
    {
		Utils.LogWarning("UserInfoManager:Init() Main.debugGenerateAllData=" + Main.debugGenerateAllData);
		if (Main.debugGenerateAllData)
		{
			Utils.LogWarning("UserInfoManager:Init() Main.debugGenerateAllData==TRUE");
			DebugGenerateDefault();
			isDataReady = true;
			Utils.LogWarning("UserInfoManager:Init() isDataReady=="+isDataReady );
			Save();
	        }
		else
		{
			 // Load sets isDataReady itself; on failure the bundle copy is cloned and saved.
			 if (!Load())
			{
				Utils.LogWarning("UserInfoManager:Init() CloneFromDefault ");
				CloneFromDefault();
				isDataReady = true;
				Utils.LogWarning("UserInfoManager:Init() isDataReady=="+isDataReady );
				Save();
				
			}
			else
			{
				Utils.LogWarning("UserInfoManager:Init() ELSE ");
			}
		}
		Utils.LogWarning("UserInfoManager:Init() Return ");
        return userInfo;
    }

    public static void Save()
    {
		// Save does nothing until isDataReady is true.
		if(isDataReady)
        {	
			Utils.LogWarning("UserInfoManager:Save() ");
			// Serialize and save to User folder
			string xmlSerialization = XML.SerializeObject(userInfo, "UserInfo");
			XML.CreateUserXML("UserInfo.xml", xmlSerialization);
			Utils.LogWarning("UserInfoManager:Save() : Done ");
		}
    }


    static bool Load()
    {
		Utils.LogWarning("UserInfoManager:Load() XML.LoadUserXML(UserInfo.xml) Start");
        string xmlSerialization = XML.LoadUserXML("UserInfo.xml");
		Utils.LogWarning("UserInfoManager:Load() XML.LoadUserXML(UserInfo.xml) Done");
        if (xmlSerialization != string.Empty)
        {
			Utils.LogWarning("UserInfoManager:Load() data != '' "  );
            // Deserialize to initialize data structure
            userInfo = XML.DeserializeObject(xmlSerialization, "UserInfo") as UserInfo;
            // Init runs before isValid so that missing worlds are created first and can pass the
            // check.
            if (userInfo != null)
                userInfo.Init();
			isDataReady = (userInfo != null && userInfo.isValid);
			return isDataReady;
        }
        else
        {
			Utils.LogWarning("UserInfoManager:Load() data == '' "  );
            return false;
        }
    }

    public static void DebugGenerateDefault()
    {
		Utils.LogWarning("UserInfoManager:DebugGenerateDefault(): Debug generate default user info");
		userInfo.DebugGenerateDefault();
		Utils.LogWarning("UserInfoManager:DebugGenerateDefault() DONE");
    }
	
	public static UserInfo CloneFromDefault()
	{
		Utils.LogWarning("UserInfoManager:CloneFromDefault() : Clone user info from default");
        string xmlSerialization = XML.LoadAppBundleXML("UserInfo.xml");
		// An empty bundle file leaves the current userInfo in place, which may be what a failed
		// Load left behind.
		if(xmlSerialization != string.Empty)
		{
			userInfo = XML.DeserializeObject(xmlSerialization, "UserInfo") as UserInfo;
			Utils.LogWarning("UserInfoManager:CloneFromDefault() : XML.DeserializeObject "  );
			Utils.LogWarning("UserInfoManager:CloneFromDefault() : userInfo.Init() "  );
			userInfo.Init();
			Utils.LogWarning("UserInfoManager:CloneFromDefault() : userInfo.Init() DONE "  );
		}
		Utils.LogWarning("UserInfoManager:CloneFromDefault() : DONE" );
		return userInfo;
	}

    /// <summary>
    /// Reloads the bundle defaults and carries over hints, tutorial, sound, review, ad removal,
    /// achievements and per-world paid and reward flags. Everything else, including story progress,
    /// comes from the bundle, and nothing is saved here.
    /// </summary>
    public static UserInfo ResetToDefault() // Reset to default data config, but keep user data
    {
        Utils.LogWarning("Reset user info to default");
        string xmlSerialization = XML.LoadAppBundleXML("UserInfo.xml");
        if (xmlSerialization != string.Empty)
        {
            // Preserve user data
            int hintCount = userInfo.hintCount;
            int tutorialId = userInfo.tutorialId;
            bool soundEnabled = userInfo.soundEnabled;
            bool[] paid = new bool[WorldDataManager.worldCount];
            bool[] rewarded = new bool[WorldDataManager.worldCount];
            bool[] completeRewarded = new bool[WorldDataManager.worldCount];
            bool wroteReview = userInfo.wroteReview;
			bool adRemoved = userInfo.adRemoved;

			uint achievementStoryMode = userInfo.achievementStoryMode;
			uint achievementSpeedMode = userInfo.achievementSpeedMode;
			uint achievementUnlock = userInfo.achievementUnlock;
			uint achievementReplay = userInfo.achievementReplay;
			uint achievementConsecutive = userInfo.achievementConsecutive;	

            for (int i = 0; i < WorldDataManager.worldCount; i++)
            {
                // Both loops look worlds up the same way through WorldMap(i), which UserWorldData
                // maps again, so preserved and restored values line up as long as the mapping does
                // not change between the loops.
                UserWorldData userWorldData = userInfo.UserWorldData(WorldDataManager.WorldMap(i));
                paid[i] = (i == 0) ? true : ((userWorldData != null) ? userWorldData.paid : false);
                rewarded[i] = false;
                rewarded[i] = userWorldData.worldUnlockRewarded;
                completeRewarded[i] = false;
                completeRewarded[i] = userWorldData.allLevelCompleteRewarded;
            }

            // Init grows or creates world data so the restore loop below finds every slot.
            userInfo = XML.DeserializeObject(xmlSerialization, "UserInfo") as UserInfo;
            userInfo.Init();
            userInfo.hintCount = hintCount;
            userInfo.tutorialId = tutorialId;
            for (int i = 0; i < WorldDataManager.worldCount; i++)
            {
                UserWorldData userWorldData = userInfo.UserWorldData(WorldDataManager.WorldMap(i));
				// Unlocked is reset to match paid, and world 0 is forced to true for both.
				userWorldData.paid = userWorldData.unlocked = (i == 0) ? true : paid[i];
                userWorldData.worldUnlockRewarded = rewarded[i];
                userWorldData.allLevelCompleteRewarded = completeRewarded[i];
            }
            userInfo.soundEnabled = soundEnabled;
            userInfo.wroteReview = wroteReview;
            userInfo.achievementStoryMode = achievementStoryMode;
            userInfo.achievementSpeedMode = achievementSpeedMode;
            userInfo.achievementUnlock = achievementUnlock;
            userInfo.achievementReplay = achievementReplay;
            userInfo.achievementConsecutive = achievementConsecutive;
			userInfo.adRemoved = adRemoved;
        }
        return userInfo;
    }
}
