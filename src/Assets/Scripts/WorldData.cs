/*
 * Describes one world's static setup: store product, scheme ids, level list, speed-mode timing,
 * unlock cost and hint reward. A debug generator derives all of these from the world index.
 * Derived properties parse the number from the "WORLD<n>" id, take the first word of the name and
 * check a few fields for validity.
 */
using UnityEngine;
using System.Xml.Serialization;

public class LevelData
{
	public BOARD_TYPE boardType;
	public int boardId;
}

public class WorldData
{
	/// <summary>
	/// Per-world level cap, which also sizes the level array in UserWorldData.
	/// </summary>
	public static int MAX_WORLD_GAMEBOARD = 500;
	
	public string id;
	public string productId;
	public string name;
	public int cubeSchemeId;
	public int levelSchemeId;
	public int levelCount;
	public float speedModeDuration;
    public float speedModeReward;
    public int lockStars;
	public float lockMoney;
    public bool isNew;
    public LevelData[] levelData = new LevelData[MAX_WORLD_GAMEBOARD];

	public int hintReward;
	public int minTime;
	public int maxTime;

    public void DebugGenerateDefault(int _id, string worldName)
    {
        id = "WORLD" + (_id+1).ToString();
		// World 0 has an empty product id; index 1 gives "…World2".
		productId = (_id > 0) ? "com.example.lostcubes.World" + (_id+1).ToString() : string.Empty;
        name = worldName;
        cubeSchemeId = _id;
        // Wraps at 99, so index 99 would reuse scheme 0.
        levelSchemeId = _id % UserInfo.MAX_WORLD_COUNT;
        for (int i = 0; i < MAX_WORLD_GAMEBOARD; i++)
        {
            if (levelData[i] == null)
                levelData[i] = new LevelData();
        }
		// Index tiers: 0–1, 2–3, 4–6, then 7 and up, use the 30, 60, 120 and 240 duration
		// constants with matching rewards.
		if (_id <= 1)
		{
            speedModeDuration = Main.SPEED_MODE_30;
            speedModeReward = Main.SPEED_REWARD_3;
		}
		else if (_id <= 3)
		{
            speedModeDuration = Main.SPEED_MODE_60;
            speedModeReward = Main.SPEED_REWARD_6;
		}
		else if (_id <= 6)
		{
            speedModeDuration = Main.SPEED_MODE_120;
            speedModeReward = Main.SPEED_REWARD_9;
		}
		else
		{
            speedModeDuration = Main.SPEED_MODE_240;
            speedModeReward = Main.SPEED_REWARD_12;
		}
		
		if (_id <= 6)
		{
            // Example: index 3 needs 360 stars and costs 0.99, while index 0 is free at 0 stars.
            lockStars = _id * 120;
			lockMoney = (_id == 0) ? 0.0f : 0.99f;
		}
		else
		{
            // With lockStars 0, VerifyStoryWorldLockStates never unlocks these worlds, which
            // leaves only lockMoney.
            lockStars = 0;
			lockMoney = 0.99f;
		}
		
        isNew = true;
		hintReward = 1;
        // Board size steps up by one enum value per world index.
        BOARD_TYPE  boardType = (BOARD_TYPE)((int)BOARD_TYPE.SIZE_5 + _id);
        // levelCount comes from the board count, yet all 500 slots below are filled whatever that
        // count is.
        levelCount = BoardDataManager.GetBoardCount(boardType);
        // populate level data
        for (int i = 0; i < MAX_WORLD_GAMEBOARD; i++)
        {
            levelData[i].boardType = boardType;
            levelData[i].boardId = i;
        }

    }

    [XmlIgnore]
    public int worldId { get { return int.Parse(id.Substring(5)) - 1; } }
	
	[XmlIgnore]
	public bool isValid
	{
		get
		{
			// A world locked by stars must also have a nonzero money price, and hintReward and
			// maxTime must both be nonzero.
			return productId != null && (lockStars == 0 || lockMoney > 0) && hintReward != 0 && maxTime != 0;
		}
	}

    [XmlIgnore]
    public string shortName
    {
        get
        {
            // "Alpha Beta" gives "Alpha"; a one-word name comes back unchanged.
            if (name.Contains(" "))
            {
                return name.Substring(0, name.IndexOf(' '));
            }
            else
                return name;
        }
    }

    [XmlIgnore]
    public bool isUnlimitedLevel { get { return levelCount == 1; } }
}
