/*
 * Stores a board id and a music choice for each world, one XML file per world under LevelScheme/.
 * Init uses the same debug, load, or bundle-reset choice for every world up to
 * WorldDataManager.worldCount. Loading rewrites old-style "WORLD…" board ids into the world's
 * short name and saves at once. When the bundle has no file, the reset builds the scheme from
 * WorldDataManager data and also saves the world record.
 */
using UnityEngine;

public class LevelScheme
{
	public string boardId;
	public BGM bgm;
}

public class LevelSchemeManager
{
	/// <summary>
	/// Sized by MAX_WORLD_COUNT (99), while Init fills indexes below worldCount, so worldCount must
	/// not exceed 99.
	/// </summary>
	static LevelScheme[] schemes = new LevelScheme[UserInfo.MAX_WORLD_COUNT];
	
	public static void Init()
	{
		bool checkForUpgrade = VersionControl.inst.hasNewUpdates;
		for (int i = 0; i < WorldDataManager.worldCount; i++)
		{
			if (Main.debugGenerateAllData)
			{
				DebugGenerateDefaultScheme(i);
				SaveScheme(i);
			}
			else
			{
				if (checkForUpgrade || !LoadScheme(i))
				{
					ResetToDefaultScheme(i);
					SaveScheme(i);
				}
			}
		}
	}

	static void DebugGenerateDefaultScheme(int id)
	{
		Utils.LogWarning("Debug generate default level scheme " + id.ToString("0000") + " data");
		LevelScheme scheme = new LevelScheme();
		// Gives the legacy form, for example "WORLD1" for id 0, which LoadScheme later converts.
		scheme.boardId = "WORLD" + (id + 1).ToString();
		scheme.bgm = BGM.MASTER;		
		schemes[id] = scheme;
	}

    static void SaveScheme(int id)
    {
        // Serialize and save to User folder
        string xmlSerialization = XML.SerializeObject(schemes[id], "LevelScheme");
        XML.CreateUserXML("LevelScheme/" + id.ToString("0000") + ".xml", xmlSerialization);
    }

    static bool LoadScheme(int id)
    {
        string xmlSerialization = XML.LoadUserXML("LevelScheme/" + id.ToString("0000") + ".xml");
        if (xmlSerialization != "")
        {
			// Deserialize to initialize data structure
			schemes[id] = XML.DeserializeObject(xmlSerialization, "LevelScheme") as LevelScheme;
			
			// Backward support, update necessary fields if data is outdated
			if (schemes[id] != null && schemes[id].boardId.Contains("WORLD"))
			{
				// The short name is the first word of the world name, for example "Alpha" from
				// "Alpha Beta".
				schemes[id].boardId = WorldDataManager.WorldData(id).shortName;
				// Saving at once means the conversion happens only on the first load.
				SaveScheme(id);
			}
			return schemes[id] != null;
        }
        else
        {
            return false;
        }
    }
	
	static void ResetToDefaultScheme(int id)
	{
		Utils.LogWarning("Reset level scheme " + id.ToString("0000") + " to default");
        string xmlSerialization = XML.LoadAppBundleXML("LevelScheme/" + id.ToString("0000") + ".xml");
        if (xmlSerialization != "")
        {
            // Deserialize to initialize data structure
			schemes[id] = XML.DeserializeObject(xmlSerialization, "LevelScheme") as LevelScheme;
        }
		else
		{
			// Reuses a scheme that was already loaded and creates one only for an empty slot.
			if (schemes[id] == null)
				schemes[id] = new LevelScheme();
			
			schemes[id].bgm = BGM.MASTER;
			schemes[id].boardId = WorldDataManager.WorldData(id).shortName;
			// Points the world record back at this scheme id and saves the world.
			WorldDataManager.WorldData(id).levelSchemeId = id;
			WorldDataManager.SaveWorld(id);
		}
	}
	
	/// <summary>
	/// Has no bounds or null check, so the slot must have been filled by Init first.
	/// </summary>
	public static string GetBoardId(int schemeId)
	{
		return schemes[schemeId].boardId;
	}
	
	public static BGM GetBGM(int schemeId)
	{
		return schemes[schemeId].bgm;
	}
}
