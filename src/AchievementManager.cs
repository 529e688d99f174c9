/*
 * Tracks player achievements as bit flags packed into five unsigned words on Main.inst.userInfo:
 * story mode, speed mode, replay, consecutive and unlock. Game events call the public Notify
 * methods. Each one reads its word, tests counters or state against the threshold tables through
 * _DictionaryAmountTest or direct bit checks, sets newly earned bits, logs each unlock by its
 * table name and persists changes through UserInfoManager.Save. The same bit position means
 * different things in different words, so a flag only has meaning next to the word it is tested
 * against. The replay word is a small state machine that NotifyStoryModeStart,
 * NotifyStoryLevelCleared and NotifyStoryLevelReset advance in turn to count replays of one
 * recorded level.
 */
using System.Collections.Generic;

public class AchievementManager
{
	//这是规定好的字节顺序，请不要更改left byte/high byte的含义
	public static uint STAR_COUNT_10			= 1;		//2^0
	/// <summary>
	/// In achievementStoryMode, bits 0-5 mark star-total milestones, bits 6-15 mark all-stars for
	/// each world, bits 16-20 mark gold-cube totals and bit 28 marks the story score. These
	/// positions are written into saved user data, so moving one would reinterpret existing saves.
	/// </summary>
	public static uint STAR_COUNT_50			= 1 << 1;	//2^1
	public static uint STAR_COUNT_100			= 1 << 2;	//etc.
	public static uint STAR_COUNT_200			= 1 << 3;
	public static uint STAR_COUNT_500			= 1 << 4;
	public static uint STAR_COUNT_1000			= 1 << 5;

	public static uint ALL_STAR_WORLD1			= 1 << 6;
	public static uint ALL_STAR_WORLD2			= 1 << 7;
	public static uint ALL_STAR_WORLD3			= 1 << 8;
	public static uint ALL_STAR_WORLD4			= 1 << 9;
	public static uint ALL_STAR_WORLD5			= 1 << 10;
	public static uint ALL_STAR_WORLD6			= 1 << 11;
	public static uint ALL_STAR_WORLD7			= 1 << 12;
	public static uint ALL_STAR_WORLD8			= 1 << 13;
	public static uint ALL_STAR_WORLD9			= 1 << 14;
	public static uint ALL_STAR_WORLD10 		= 1 << 15;

	public static uint GOLD_CUBE_50				= 1 << 16;
	public static uint GOLD_CUBE_100			= 1 << 17;
	public static uint GOLD_CUBE_200			= 1 << 18;
	public static uint GOLD_CUBE_300			= 1 << 19;
	public static uint GOLD_CUBE_400			= 1 << 20;

	public static uint SCORE_STORY_50000		= 1 << 28;

	/// <summary>
	/// Threshold for each star-total flag, listed highest first. _DictionaryAmountTest stops at the
	/// first flag already set, so with this order one set flag stands for all lower ones.
	/// </summary>
	private static Dictionary<uint, int> starCountTestDict = new Dictionary<uint, int>() {
		{STAR_COUNT_1000, 1000}, {STAR_COUNT_500, 500}, {STAR_COUNT_200, 200},
		{STAR_COUNT_100, 100}, {STAR_COUNT_50, 50}, {STAR_COUNT_10, 10},
		
	};

	/// <summary>
	/// Gold-cube thresholds, also highest first. They are tested against AllPlanetsGoldCubes and
	/// share the story word with the star flags.
	/// </summary>
	private static Dictionary<uint, int> goldCubeTestDict = new Dictionary<uint, int>() {
		{GOLD_CUBE_400, 400}, {GOLD_CUBE_300, 300}, {GOLD_CUBE_200, 200},
		{GOLD_CUBE_100, 100}, {GOLD_CUBE_50, 50},
	};

	/// <summary>
	/// Name reported for each story-mode flag. Every flag that can be set in the story word needs
	/// an entry here, or the indexer throws KeyNotFoundException at unlock time.
	/// </summary>
	private static Dictionary<uint, string> achievementStoryModeName = new Dictionary<uint, string>() {
		{STAR_COUNT_10		, "StarCount10"		},
		{STAR_COUNT_50		, "StarCount50"		},
		{STAR_COUNT_100		, "StarCount100"	},
		{STAR_COUNT_200		, "StarCount200"	},
		{STAR_COUNT_500		, "StarCount500"	},
		{STAR_COUNT_1000	, "StarCount1000"	},

		{ALL_STAR_WORLD1	, "AllStarWorld01"	},
		{ALL_STAR_WORLD2	, "AllStarWorld02"	},
		{ALL_STAR_WORLD3	, "AllStarWorld03"	},
		{ALL_STAR_WORLD4	, "AllStarWorld04"	},
		{ALL_STAR_WORLD5	, "AllStarWorld05"	},
		{ALL_STAR_WORLD6	, "AllStarWorld06"	},
		{ALL_STAR_WORLD7	, "AllStarWorld07"	},
		{ALL_STAR_WORLD8	, "AllStarWorld08"	},
		{ALL_STAR_WORLD9	, "AllStarWorld09"	},
		{ALL_STAR_WORLD10	, "AllStarWorld10"	},

		{GOLD_CUBE_50		, "Has50GoldCubes"	},
		{GOLD_CUBE_100		, "Has100GoldCubes"	},
		{GOLD_CUBE_200		, "Has200GoldCubes"	},
		{GOLD_CUBE_300		, "Has300GoldCubes"	},
		{GOLD_CUBE_400		, "Has400GoldCubes"	},

		{SCORE_STORY_50000	, "ScoreStory50000"	},
	};
	//This is for SPEED Mode Achievement Check
	public static uint SPEED_BOARD_5			= 1 << 20;
	/// <summary>
	/// These flags are stored in achievementSpeedMode, a separate word, so reusing bits 20-25 and
	/// 28 does not touch the story-mode flags at the same positions.
	/// </summary>
	public static uint SPEED_BOARD_10			= 1 << 21;
	public static uint SPEED_BOARD_15			= 1 << 22;
	public static uint SPEED_BOARD_18			= 1 << 23;
	public static uint SPEED_BOARD_22			= 1 << 24;
	public static uint SPEED_BOARD_25			= 1 << 25;

	public static uint SCORE_SPEED_50000		= 1 << 28;

	/// <summary>
	/// Boards-cleared thresholds for speed mode, highest first for the same early-exit reason as
	/// the star table.
	/// </summary>
	private static Dictionary<uint, int> speedBoardTestDict = new Dictionary<uint, int>() {
		{SPEED_BOARD_25, 25 }, {SPEED_BOARD_22, 22}, {SPEED_BOARD_18, 18},
		{SPEED_BOARD_15, 15}, {SPEED_BOARD_10, 10}, {SPEED_BOARD_5, 5},
	};

	private static Dictionary<uint, string> achievementSpeedModeName = new Dictionary<uint, string>() {
		{SPEED_BOARD_5		, "SpeedGameSolved5"	},
		{SPEED_BOARD_10		, "SpeedGameSolved10"	},
		{SPEED_BOARD_15		, "SpeedGameSolved15"	},
		{SPEED_BOARD_18		, "SpeedGameSolved18"	},
		{SPEED_BOARD_22		, "SpeedGameSolved22"	},
		{SPEED_BOARD_25		, "SpeedGameSolved25"	},

		{SCORE_SPEED_50000	, "ScoreSpeed50000"		},
	};

	//这里是还没有集中的实用位或特殊size的
	public static uint STORY_REPLAY_COUNT_MASK		= (uint)0xFF << 0;
	/// <summary>
	/// Layout of achievementReplay: bits 0-7 count replays of the recorded level, bits 8-15 hold
	/// its level id and bits 16-19 its world id (0xF00 &lt;&lt; 8 is 0xF0000). Bits 24 and 25 are
	/// the cleared and replayed states, and bits 28-30 are the earned replay achievements.
	/// </summary>
	public static uint LAST_REPLAY_LEVEL_ID_MASK	= (uint)0xFF << 8;
	public static uint LAST_REPLAY_WORLD_ID_MASK	= (uint)0xF00 << 8;

	/// <summary>
	/// 0x70000000 covers bits 28-30, exactly the three REPLAY_SAME_BOARD flags. ANDing with it
	/// forgets the recorded level, count and state while keeping earned achievements.
	/// </summary>
	public static uint REPLAY_ACHIEVEMENT_MASK		= (uint)0x70000000;
	public static uint STORY_LEVEL_CLEARED			= 1 << 24;
	public static uint STORY_LEVEL_REPLAYED			= 1 << 25;

	public static uint REPLAY_SAME_BOARD_TIMES_10	= 1 << 28;
	public static uint REPLAY_SAME_BOARD_TIMES_20	= 1 << 29;
	public static uint REPLAY_SAME_BOARD_TIMES_40	= 1 << 30;

	/// <summary>
	/// Replay-count thresholds, highest first; only _LevelResetTest uses them.
	/// </summary>
	private static Dictionary<uint, int> replaySameBoardTest = new Dictionary<uint, int>() {
		{REPLAY_SAME_BOARD_TIMES_40, 40 }, {REPLAY_SAME_BOARD_TIMES_20, 20}, {REPLAY_SAME_BOARD_TIMES_10, 10},
	};

	private static Dictionary<uint, string> achievementReplayName = new Dictionary<uint, string>() {
		{REPLAY_SAME_BOARD_TIMES_10		, "ReplayedSame10"	},
		{REPLAY_SAME_BOARD_TIMES_20		, "ReplayedSame20"	},
		{REPLAY_SAME_BOARD_TIMES_40		, "ReplayedSame40"	},
	};

	//special for consecutive achievements
	public static uint CONSECUTIVE_TYPE_MASK		= (uint)0xFFF << 20;

	/// <summary>
	/// Layout of achievementConsecutive: bits 20-31 name the streak being counted, with one bit per
	/// target below. Bits 8-19 record achieved streaks as the type bit shifted right by 12, and
	/// bits 0-7 hold the streak length.
	/// </summary>
	public static uint CONSECUTIVE_ACHIEVED_MASK	= (uint)0xFFF << 8;
	public static uint CONSECUTIVE_COUNT_MASK		= (uint)0xFF << 0;

	/// <summary>
	/// Example: CONSECUTIVE_10_1_STAR is bit 20; once earned, bit 20 &gt;&gt; 12, which is bit 8,
	/// is set in the achieved field.
	/// </summary>
	public static uint CONSECUTIVE_10_1_STAR			= 1 << 20;
	public static uint CONSECUTIVE_20_2_STAR			= 1 << 21;
	public static uint CONSECUTIVE_6_3_STAR_5x5			= 1 << 22;
	public static uint CONSECUTIVE_6_3_STAR_6x6			= 1 << 23;
	public static uint CONSECUTIVE_5_3_STAR_7x7			= 1 << 24;
	public static uint CONSECUTIVE_5_3_STAR_8x8			= 1 << 25;
	public static uint CONSECUTIVE_4_3_STAR_9x9			= 1 << 26;
	public static uint CONSECUTIVE_4_3_STAR_10x10		= 1 << 27;
	public static uint CONSECUTIVE_4_3_STAR_11x11		= 1 << 28;
	public static uint CONSECUTIVE_3_3_STAR_12x12		= 1 << 29;
	public static uint CONSECUTIVE_3_3_STAR_13x13		= 1 << 30;
	public static uint CONSECUTIVE_3_3_STAR_14x14		= 1u << 31;

	/// <summary>
	/// Group masks used to break a streak when the star result changes: bit 20 for 1-star, bit 21
	/// for 2-star, and 0xFFC &lt;&lt; 20 (bits 22-31) covering all ten 3-star board sizes.
	/// </summary>
	public static uint CONSECUTIVE_1_STAR_MASK			= 1 << 20;
	public static uint CONSECUTIVE_2_STAR_MASK			= 1 << 21;
	public static uint CONSECUTIVE_3_STAR_MASK			= (uint)0xFFC << 20;

	/// <summary>
	/// Maps each group mask to the star count that continues it. _ConsecutiveStarTest tests these
	/// with HasMasked, so any bit in the 3-star range matches.
	/// </summary>
	private static Dictionary<uint, int> consecutiveMaskDict = new Dictionary<uint, int>() {
		{CONSECUTIVE_1_STAR_MASK, 1 }, {CONSECUTIVE_2_STAR_MASK, 2}, {CONSECUTIVE_3_STAR_MASK, 3},
	};

	/// <summary>
	/// Keyed by the streak type bit, not by the achieved bit that is stored once the streak is
	/// earned.
	/// </summary>
	private static Dictionary<uint, string> achievementConsecutiveName = new Dictionary<uint, string>() {
		{CONSECUTIVE_10_1_STAR		, "1StarConclude10Times"	},
		{CONSECUTIVE_20_2_STAR		, "2StarsConclude20Times"	},
		{CONSECUTIVE_6_3_STAR_5x5	, "3Stars6Times5x5"			},
		{CONSECUTIVE_6_3_STAR_6x6	, "3Stars6Times6x6"			},
		{CONSECUTIVE_5_3_STAR_7x7	, "3Stars5Times7x7"			},
		{CONSECUTIVE_5_3_STAR_8x8	, "3Stars5Times8x8"			},
		{CONSECUTIVE_4_3_STAR_9x9	, "3Stars4Times9x9"			},
		{CONSECUTIVE_4_3_STAR_10x10	, "3Stars4Times10x10"		},
		{CONSECUTIVE_4_3_STAR_11x11	, "3Stars4Times11x11"		},
		{CONSECUTIVE_3_3_STAR_12x12	, "3Stars3Times12x12"		},
		{CONSECUTIVE_3_3_STAR_13x13	, "3Stars3Times13x13"		},
		{CONSECUTIVE_3_3_STAR_14x14	, "3Stars3Times14x14"		},
	};

	/// <summary>
	/// Layout of achievementUnlock: bits 0-11 count hints used, up to 0xFFF (4095). Bits 16-21 are
	/// hint milestones, bits 22-30 are world unlocks and bit 31 is the credits view.
	/// </summary>
	public static uint HINT_COUNT_MASK				= (uint)0xFFF << 0;

	public static uint HINT_USE_10					= 1 << 16;
	public static uint HINT_USE_50					= 1 << 17;
	public static uint HINT_USE_100					= 1 << 18;
	public static uint HINT_USE_200					= 1 << 19;
	public static uint HINT_USE_500					= 1 << 20;
	public static uint HINT_USE_1000				= 1 << 21;

	public static uint UNLOCK_WORLD2				= 1 << 22;
	public static uint UNLOCK_WORLD3				= 1 << 23;
	public static uint UNLOCK_WORLD4				= 1 << 24;
	public static uint UNLOCK_WORLD5				= 1 << 25;
	public static uint UNLOCK_WORLD6				= 1 << 26;
	public static uint UNLOCK_WORLD7				= 1 << 27;
	public static uint UNLOCK_WORLD8				= 1 << 28;
	public static uint UNLOCK_WORLD9				= 1 << 29;
	public static uint UNLOCK_WORLD10				= 1 << 30;

	public static uint UNLOCK_CREDIT				= 1u << 31;

	/// <summary>
	/// Hint-count thresholds, highest first like the other test tables.
	/// </summary>
	private static Dictionary<uint, int> hintUsedTestDict = new Dictionary<uint, int>() {
		{HINT_USE_1000, 1000 }, {HINT_USE_500, 500}, {HINT_USE_200, 200},
		{HINT_USE_100, 100}, {HINT_USE_50, 50}, {HINT_USE_10, 10},
	};

	private static Dictionary<uint, string> achievementUnlockName = new Dictionary<uint, string>() {
		{HINT_USE_10		, "UsedHint10"		},
		{HINT_USE_50		, "UsedHint50"		},
		{HINT_USE_100		, "UsedHint100"		},
		{HINT_USE_200		, "UsedHint200"		},
		{HINT_USE_500		, "UsedHint500"		},
		{HINT_USE_1000		, "UsedHint1000"	},

		{UNLOCK_WORLD2		, "KeyWorld02"		},
		{UNLOCK_WORLD3		, "KeyWorld03"		},
		{UNLOCK_WORLD4		, "KeyWorld04"		},
		{UNLOCK_WORLD5		, "KeyWorld05"		},
		{UNLOCK_WORLD6		, "KeyWorld06"		},
		{UNLOCK_WORLD7		, "KeyWorld07"		},
		{UNLOCK_WORLD8		, "KeyWorld08"		},
		{UNLOCK_WORLD9		, "KeyWorld09"		},
		{UNLOCK_WORLD10		, "KeyWorld10"		},
		{UNLOCK_CREDIT		, "VisitedCredit"	},
	};


	/// <summary>
	/// True only when every bit of testVal is set in val; with a testVal of 0 it is always true.
	/// </summary>
	private static bool IsMarked(uint val, uint testVal) {
		return ((val & testVal) == testVal);
	}

	/// <summary>
	/// True when any bit of mask is set, which multi-bit masks such as CONSECUTIVE_3_STAR_MASK
	/// need.
	/// </summary>
	private static bool HasMasked(uint val, uint mask) {
		return ((val & mask) != 0);
	}

	private static void ReportAchievementUnlocked(string name) {
		//there's no individual success PopUp yet, so use this as a log PopUp:
		Utils.LogError("ACHIEVEMENT UNLOCKED\n[" + name + "]");
	}

	//For Test When Finish Game
	private static uint _DictionaryAmountTest(uint currentAchievement, int testNumber, Dictionary<uint, int> dictNumber, Dictionary<uint, string> dictName) {
		// Walks the thresholds in the table's enumeration order, written highest first, and
		// returns the word with every newly reached flag set, reporting each by name. If it meets
		// a flag that is already set it returns at once, because the lower flags were set along
		// with it. Example: 120 stars with no flags set skips 1000, 500 and 200, then sets and
		// reports 100, 50 and 10. A later call with 120 stops at the set 100 flag and changes
		// nothing.
		foreach(uint a in dictNumber.Keys) {
			if( IsMarked(currentAchievement, a) )
				return currentAchievement;
			if( testNumber >= dictNumber[a] ) {
				currentAchievement |= a;
				ReportAchievementUnlocked(dictName[a]);
			}
		}
		return currentAchievement;
	}

	public static void NotifyStoryModeStart() {
		// Runs when a story level starts. If the recorded level differs from the current one, the
		// record restarts for the current level with the count and state flags cleared. If the
		// same level was cleared since the last start, this start counts as one replay; otherwise
		// nothing changes.
		uint achievementReplay = Main.inst.userInfo.achievementReplay;

		// The world id sits in bits 16-19 and the level id in bits 8-15, so these shifts recover
		// values 0-15 and 0-255.
		int replayWorldID = (int)((achievementReplay & LAST_REPLAY_WORLD_ID_MASK) >> 16);
		int replayGameID = (int)((achievementReplay & LAST_REPLAY_LEVEL_ID_MASK) >> 8);
		int currentWorldID = Main.inst.worldData.worldId;
		int currentGameID = Main.inst.userInfo.gameId;

		if( replayWorldID != currentWorldID || replayGameID != currentGameID ) {
			achievementReplay &= REPLAY_ACHIEVEMENT_MASK;	//New Started, keep the achievement bits, reset status bits, record new world/game ID
			// Example: world 2, game 7 packs as (2 << 16) | (7 << 8) = 0x20700, on top of the kept
			// bits 28-30.
			achievementReplay |= (uint)(((currentWorldID) << 16) | ((currentGameID) << 8));
			Main.inst.userInfo.achievementReplay = achievementReplay;
			UserInfoManager.Save();
			_DebugReportReplayStatus();
		} else if( IsMarked(achievementReplay, STORY_LEVEL_CLEARED) ) {
			// Adding 1 to the whole word bumps the count in bits 0-7. The swap from CLEARED to
			// REPLAYED then makes _LevelResetTest treat the next clear as a finished replay.
			achievementReplay += 1;
			achievementReplay &= ~STORY_LEVEL_CLEARED;
			achievementReplay |= STORY_LEVEL_REPLAYED;
			Main.inst.userInfo.achievementReplay = achievementReplay;
			UserInfoManager.Save();
			_DebugReportReplayStatus();
		}

	}


	public static void NotifySpeedModeStart() {
		// Entering speed mode drops the recorded level, its state flags and its count once any
		// replay has been counted, keeping only bits 28-30. With a zero count the word is left as
		// it is.
		uint achievementReplay = Main.inst.userInfo.achievementReplay;
		uint achievementReplayCount = (achievementReplay & AchievementManager.STORY_REPLAY_COUNT_MASK);
		if( achievementReplayCount > 0 ) {
			achievementReplay &= REPLAY_ACHIEVEMENT_MASK;	//the older replay data meaning little now
			Main.inst.userInfo.achievementReplay = achievementReplay;
			UserInfoManager.Save();
			_DebugReportReplayStatus();
		}
	}

	static void _DebugReportReplayStatus() {
	}


	public static void NotifyStoryLevelCleared(int sessionStars, int sessionScores, BOARD_TYPE boardType) {
		// These checks run in this order on each clear. Each test reads the stored word fresh and
		// saves its own change.
		_StarCountTest();
		_GoldCubeTest();
		_AllStarsTest();
		_ConsecutiveStarTest(sessionStars, boardType);

		// The score flag is set once; later high scores find it marked and do nothing.
		if( sessionScores >= 50000 && !IsMarked(Main.inst.userInfo.achievementStoryMode, SCORE_STORY_50000) ) {
			Main.inst.userInfo.achievementStoryMode |= SCORE_STORY_50000;
			ReportAchievementUnlocked(achievementStoryModeName[SCORE_STORY_50000]);
			UserInfoManager.Save();
		}

		// Replay bookkeeping runs after the achievement tests for this clear.
		_LevelResetTest();//for most cases: niether Cleared nor Reset
		_DebugReportReplayStatus();
	}

	//这是和level cleared相仿的；但是会同时检查上面的level cleared里的相关统计，而replay cleared专计算自己的数据
	//要放在level cleared后，因为如果是同一个level，cleared必须继续保存
	//一定发生在没有level cleared的情况下。如果换了level，所有recorded level会被重设
	//显然运行前提等同level cleared，要求achievementReplay被添加STORY_LEVEL_CLEARED
	public static void NotifyStoryLevelReset() {
		// Counts a restart of the level that was just cleared as a replay, the same way
		// NotifyStoryModeStart does. It acts only when CLEARED is set. If the recorded level is
		// not the current one, it clears the ids and state flags but keeps the count and bits
		// 28-30.
		uint achievementReplay = Main.inst.userInfo.achievementReplay;

		//this is not the same level already cleared, running consecutive start count
		if( !IsMarked(achievementReplay, STORY_LEVEL_CLEARED) ) {
			_DebugReportReplayStatus();
			return;
		}

		int replayWorldID = (int)((achievementReplay & LAST_REPLAY_WORLD_ID_MASK) >> 16);
		int replayGameID = (int)((achievementReplay & LAST_REPLAY_LEVEL_ID_MASK) >> 8);
		int currentWorldID = Main.inst.worldData.worldId;
		int currentGameID = Main.inst.userInfo.gameId;

		if( replayWorldID != currentWorldID || replayGameID != currentGameID ) {
			Main.inst.userInfo.achievementReplay &= (REPLAY_ACHIEVEMENT_MASK | STORY_REPLAY_COUNT_MASK);
			UserInfoManager.Save();
			_DebugReportReplayStatus();
			return;
		}

		// Because CLEARED is removed here, a start that follows this reset on the same level finds
		// CLEARED unset and does not count the replay a second time.
		achievementReplay += 1;
		achievementReplay &= ~STORY_LEVEL_CLEARED;
		achievementReplay |= STORY_LEVEL_REPLAYED;
		Main.inst.userInfo.achievementReplay = achievementReplay;
		UserInfoManager.Save();
		_DebugReportReplayStatus();
	}

	//happens when finished a story level
	//第一次触发同场景的比赛后，判断并会给本次游戏的level将增加状态
	//而下一次触发同场景的比赛后，会检查比赛记录的游戏总数，执行总数判断逻辑
	//触发条件是account中的record的level与当前level一致
	static void _LevelResetTest() {
		// Advances the replay state when a story level is cleared. On a clear with REPLAYED unset,
		// it records the current level if needed and sets CLEARED. A clear after a counted replay
		// of the same level swaps REPLAYED back to CLEARED and tests the count. A clear of a
		// different level after a replay forgets everything except bits 28-30.
		uint achievementReplay = Main.inst.userInfo.achievementReplay;
		int replayWorldID = (int)((achievementReplay & LAST_REPLAY_WORLD_ID_MASK) >> 16);
		int replayGameID = (int)((achievementReplay & LAST_REPLAY_LEVEL_ID_MASK) >> 8);
		int currentWorldID = Main.inst.worldData.worldId;
		int currentGameID = Main.inst.userInfo.gameId;

		if( !IsMarked(achievementReplay, STORY_LEVEL_REPLAYED) ) {				//一般情况下，第一次触发在两次结局之间重新开局	
			// When the level differs, the old ids and state flags are dropped, the count and bits
			// 28-30 are kept, and the current ids are written in.
			if( replayWorldID != currentWorldID || replayGameID != currentGameID ) {	//replay data不同
				achievementReplay &= (REPLAY_ACHIEVEMENT_MASK | STORY_REPLAY_COUNT_MASK);
				achievementReplay |= (uint)(((currentWorldID) << 16) | ((currentGameID) << 8));
			}
			achievementReplay |= STORY_LEVEL_CLEARED;
			Main.inst.userInfo.achievementReplay = achievementReplay;
			UserInfoManager.Save();
			_DebugReportReplayStatus();
			return;
		} else if(replayWorldID != currentWorldID || replayGameID != currentGameID ) {	//不会重复记录
			achievementReplay &= REPLAY_ACHIEVEMENT_MASK;
			Main.inst.userInfo.achievementReplay = achievementReplay;
			UserInfoManager.Save();
			_DebugReportReplayStatus();
			return;
		}
					
		// Example cycle: a clear sets CLEARED, a start or reset bumps the count to 1 and sets
		// REPLAYED, and the next clear lands here. After ten such cycles the count is 10 and
		// REPLAY_SAME_BOARD_TIMES_10 is earned.
		achievementReplay &= ~STORY_LEVEL_REPLAYED;
		achievementReplay |= STORY_LEVEL_CLEARED;

		int replayCount = (int)(achievementReplay & STORY_REPLAY_COUNT_MASK);
		if( replayCount > 0 ) {
			Main.inst.userInfo.achievementReplay = _DictionaryAmountTest(achievementReplay, replayCount, replaySameBoardTest, achievementReplayName);
		}

		UserInfoManager.Save();
		_DebugReportReplayStatus();
	}

	private static void _StarCountTest() {
		// Compares the total stars across all planets with the star table, and saves only when a
		// flag was added.
		uint currentAchievement = Main.inst.userInfo.achievementStoryMode;
		int currentStars = Main.inst.userInfo.AllPlanetsUserStars();
		uint newAchievement = _DictionaryAmountTest(currentAchievement, currentStars, 
			starCountTestDict, achievementStoryModeName);

		if( newAchievement != currentAchievement ) {
			Main.inst.userInfo.achievementStoryMode = newAchievement;
			UserInfoManager.Save();
		}
	}

	private static void _GoldCubeTest() {
		// Same pattern as the star test, using the total gold cubes across all planets.
		uint currentAchievement = Main.inst.userInfo.achievementStoryMode;
		int currentGoldCubes = Main.inst.userInfo.AllPlanetsGoldCubes();
		uint newAchievement = _DictionaryAmountTest(currentAchievement, currentGoldCubes,
			goldCubeTestDict, achievementStoryModeName);

		if( newAchievement != currentAchievement ) {
			Main.inst.userInfo.achievementStoryMode = newAchievement;
			UserInfoManager.Save();
		}
	}
		

	private static void _AllStarsTest() {
		UserInfo userInfo = Main.inst.userInfo;
		uint achievementStoryMode = Main.inst.userInfo.achievementStoryMode;
		uint achievementAllstarsToUnlock;

		// World ids 0-9 map to the ten all-star flags; any other id returns without a check.
		switch( Main.inst.worldData.worldId ) {
			case 0: achievementAllstarsToUnlock = ALL_STAR_WORLD1; break;
			case 1: achievementAllstarsToUnlock = ALL_STAR_WORLD2; break;
			case 2: achievementAllstarsToUnlock = ALL_STAR_WORLD3; break;
			case 3: achievementAllstarsToUnlock = ALL_STAR_WORLD4; break;
			case 4: achievementAllstarsToUnlock = ALL_STAR_WORLD5; break;
			case 5: achievementAllstarsToUnlock = ALL_STAR_WORLD6; break;
			case 6: achievementAllstarsToUnlock = ALL_STAR_WORLD7; break;
			case 7: achievementAllstarsToUnlock = ALL_STAR_WORLD8; break;
			case 8: achievementAllstarsToUnlock = ALL_STAR_WORLD9; break;
			case 9: achievementAllstarsToUnlock = ALL_STAR_WORLD10; break;
			default:
				return;
		}

		if( IsMarked(achievementStoryMode, achievementAllstarsToUnlock) ) {
			return;
		}

		UserWorldData currentWorldData = userInfo.currentStoryWorldData;
		// Worlds flagged isUnlimitedLevel have no fixed maximum and are never awarded. Otherwise
		// the maximum is three stars per level, so 20 levels need exactly 60 stars.
		if( !Main.inst.worldData.isUnlimitedLevel ) {
			int maxStars = Main.inst.worldData.levelCount * 3;
			if( currentWorldData.totalUserStars == maxStars ) {
				achievementStoryMode |= achievementAllstarsToUnlock;
				Main.inst.userInfo.achievementStoryMode = achievementStoryMode;
				ReportAchievementUnlocked(achievementStoryModeName[achievementAllstarsToUnlock]);
				UserInfoManager.Save();
			}
		}
	}


	private static void _ConsecutiveStarTest(int stars, BOARD_TYPE boardType) {
		uint achievementKey = Main.inst.userInfo.achievementConsecutive;
		// Breaks the current streak when this clear's stars differ from the star value of the
		// group that holds the stored type bit; this clears the type and count but keeps the
		// achieved bits. A change of board size within the 3-star group passes this check and is
		// caught below, where the stored type differs from the target.
		if( HasMasked(achievementKey, CONSECUTIVE_TYPE_MASK) ) {
			foreach(uint key in consecutiveMaskDict.Keys) {
				if( HasMasked(achievementKey, key) 
					&& stars != consecutiveMaskDict[key]
				) {																	//It's older star type achievement
					achievementKey &= ~(CONSECUTIVE_TYPE_MASK | CONSECUTIVE_COUNT_MASK);
					break;
				}
			}
		}

		uint targetedConsecutiveType;
		int consecutiveCount;

		// Stars 1 and 2 have one target each. Any other value picks a 3-star target by board size,
		// and board types outside 5-14 return without saving.
		if(stars == 1) {
			targetedConsecutiveType = AchievementManager.CONSECUTIVE_10_1_STAR;
			consecutiveCount = 10;
		} else if (stars == 2) {
			targetedConsecutiveType = AchievementManager.CONSECUTIVE_20_2_STAR;
			consecutiveCount = 20;
		} else {
			switch(boardType) {
			case BOARD_TYPE.SIZE_5:
				targetedConsecutiveType = AchievementManager.CONSECUTIVE_6_3_STAR_5x5;
				consecutiveCount = 6;
				break;
			case BOARD_TYPE.SIZE_6:
				targetedConsecutiveType = AchievementManager.CONSECUTIVE_6_3_STAR_6x6;
				consecutiveCount = 6;
				break;
			case BOARD_TYPE.SIZE_7:
				targetedConsecutiveType = AchievementManager.CONSECUTIVE_5_3_STAR_7x7;
				consecutiveCount = 5;
				break;
			case BOARD_TYPE.SIZE_8:
				targetedConsecutiveType = AchievementManager.CONSECUTIVE_5_3_STAR_8x8;
				consecutiveCount = 5;
				break;
			case BOARD_TYPE.SIZE_9:
				targetedConsecutiveType = AchievementManager.CONSECUTIVE_4_3_STAR_9x9;
				consecutiveCount = 4;
				break;
			case BOARD_TYPE.SIZE_10:
				targetedConsecutiveType = AchievementManager.CONSECUTIVE_4_3_STAR_10x10;
				consecutiveCount = 4;
				break;
			case BOARD_TYPE.SIZE_11:
				targetedConsecutiveType = AchievementManager.CONSECUTIVE_4_3_STAR_11x11;
				consecutiveCount = 4;
				break;
			case BOARD_TYPE.SIZE_12:
				targetedConsecutiveType = AchievementManager.CONSECUTIVE_3_3_STAR_12x12;
				consecutiveCount = 3;
				break;
			case BOARD_TYPE.SIZE_13:
				targetedConsecutiveType = AchievementManager.CONSECUTIVE_3_3_STAR_13x13;
				consecutiveCount = 3;
				break;
			case BOARD_TYPE.SIZE_14:
				targetedConsecutiveType = AchievementManager.CONSECUTIVE_3_3_STAR_14x14;
				consecutiveCount = 3;
				break;
			default:
				return;
			}
		}


		// Counting stops once this target's achieved bit (type bit >> 12) is set. Otherwise the
		// low byte is incremented first. If the stored type matches, that increment is the streak
		// step, and reaching the needed count clears the type and count and sets the achieved bit.
		// Example: three 3-star clears on 9x9 leave a count of 3; the fourth makes 4, meets 4, and
		// sets bit 26 >> 12, which is bit 14.
		if( !IsMarked(achievementKey, targetedConsecutiveType >> 12) ) {
			++achievementKey;
			if( IsMarked(achievementKey, targetedConsecutiveType) ) {
				if( (achievementKey & AchievementManager.CONSECUTIVE_COUNT_MASK) >= consecutiveCount ) {
					achievementKey &= ~(CONSECUTIVE_TYPE_MASK | CONSECUTIVE_COUNT_MASK);
					achievementKey |= targetedConsecutiveType >> 12;
					ReportAchievementUnlocked(achievementConsecutiveName[targetedConsecutiveType]);
				}
			} else {
				// A different or empty type starts a new streak at 1 for this target, overwriting
				// the increment above.
				achievementKey &= ~(CONSECUTIVE_TYPE_MASK | CONSECUTIVE_COUNT_MASK);
				achievementKey |= targetedConsecutiveType | 1;
			}
		}

		// Saves only when the word changed, which it does not when the target was already
		// achieved.
		if( Main.inst.userInfo.achievementConsecutive != achievementKey ) {
			Main.inst.userInfo.achievementConsecutive = achievementKey;
			UserInfoManager.Save();
		}
	}

	public static void NotifySpeedModeTimeUp(int sessionScores) {
		// Speed sessions end here: the boards-cleared count is tested first, then the session
		// score against the one-time 50000 flag.
		_MaxBoardClearedTest();
		if( sessionScores >= 50000 && !IsMarked(Main.inst.userInfo.achievementSpeedMode, SCORE_SPEED_50000) ) {
			Main.inst.userInfo.achievementSpeedMode |= SCORE_SPEED_50000;
			ReportAchievementUnlocked(achievementSpeedModeName[SCORE_SPEED_50000]);
			UserInfoManager.Save();
		}
	}

	private static void _MaxBoardClearedTest() {
		uint currentAchievement = Main.inst.userInfo.achievementSpeedMode;
		// Tested against Main.inst.speedModeBoardsCleared as it stands at time-up.
		int currentBoards = Main.inst.speedModeBoardsCleared;

		uint newAchievement = _DictionaryAmountTest(currentAchievement, currentBoards, 
			speedBoardTestDict, achievementSpeedModeName);

		if( newAchievement != currentAchievement ) {
			Main.inst.userInfo.achievementSpeedMode = newAchievement;
			UserInfoManager.Save();
		}
	}


	public static void NotifyHintUsed() {
		uint currentCount = Main.inst.userInfo.achievementUnlock;

		// The hint count lives in bits 0-11, so adding 1 to the whole word increments it. At 0xFFF
		// the count stops and no further milestones are checked. Example: a stored 49 becomes 50,
		// which sets HINT_USE_50 and also HINT_USE_10 if that is not yet set.
		int hintCount = (int)(currentCount & HINT_COUNT_MASK);
		if( hintCount < HINT_COUNT_MASK ) {							//because of storage form, 0xFFF is the maximum testable count
			currentCount += 1;
			Main.inst.userInfo.achievementUnlock = _DictionaryAmountTest(currentCount, hintCount + 1, hintUsedTestDict, achievementUnlockName);
			UserInfoManager.Save();
		}
	}

	public static void NotifyWorldUnlocked(int id) {
		uint achievementUnlocked;
		// World ids 1-9 map to the unlock flags for worlds 2-10. The bit is set, reported and
		// saved on every call with such an id, with no check for an earlier unlock.
		switch(id) {
		case 1: achievementUnlocked = UNLOCK_WORLD2; break;
		case 2: achievementUnlocked = UNLOCK_WORLD3; break;
		case 3: achievementUnlocked = UNLOCK_WORLD4; break;
		case 4: achievementUnlocked = UNLOCK_WORLD5; break;
		case 5: achievementUnlocked = UNLOCK_WORLD6; break;
		case 6: achievementUnlocked = UNLOCK_WORLD7; break;
		case 7: achievementUnlocked = UNLOCK_WORLD8; break;
		case 8: achievementUnlocked = UNLOCK_WORLD9; break;
		case 9: achievementUnlocked = UNLOCK_WORLD10; break;
		//can't happen by now
		default: return;
		}
		Main.inst.userInfo.achievementUnlock |= achievementUnlocked;
		ReportAchievementUnlocked(achievementUnlockName[achievementUnlocked]);
		UserInfoManager.Save();
	}

	public static void NotifyCreditViewed() {
		// Checked first so the credits flag is reported and saved only once.
		if( !IsMarked(Main.inst.userInfo.achievementUnlock, UNLOCK_CREDIT) ) {
			Main.inst.userInfo.achievementUnlock |= UNLOCK_CREDIT;
			ReportAchievementUnlocked(achievementUnlockName[UNLOCK_CREDIT]);
			UserInfoManager.Save();
		}
	}

}
