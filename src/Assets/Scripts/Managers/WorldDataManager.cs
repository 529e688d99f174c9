/*
 * Works out how many worlds exist, and loads, saves and resets each world's data as XML. A user
 * copy is kept in the save area, apart from the copies bundled with the app. WorldHeader holds the
 * world count and a comma-separated map from slot to one-based world number, and WorldDataManager
 * keeps the header and the WorldData array in static fields. Init must run first: it loads the
 * user header and worlds. If debug generation is on, loading fails or the version check reports
 * updates, it rebuilds the header and each world from generated or bundled data and writes them
 * back to user files. Lookups then go through WorldData, which maps an id through the header
 * before indexing.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.IO;

public class WorldHeader { 
	public int worldCount;
	/// <summary>
	/// One-based world numbers, one per slot and separated by commas, for example "2,1,3"; Init
	/// parses them into _worldMap.
	/// </summary>
	public string worldMap;

	/// <summary>
	/// The parsed form of worldMap, kept out of the XML so only the string is saved.
	/// </summary>
	[XmlIgnore]
	public int[] _worldMap;
	
	/// <summary>
	/// Reads the first worldCount entries of worldMap and ignores any extra entries; a count of
	/// zero leaves _worldMap untouched.
	/// </summary>
	public void Init() {
		if(worldCount > 0) {
			_worldMap = new int[worldCount];
			
			string[] worldMapArray = worldMap.Split(',');	
			for (int i = 0; i < worldCount; i++) {		
				_worldMap[i] = int.Parse(worldMapArray[i]);		
			}
		}
	}

	/// <summary>
	/// Sets worldCount from disk or from the bundle, depending on the platform. Only the
	/// bundled-header branches also refresh worldMap and _worldMap.
	/// </summary>
	public void ResetToDefault() {
		string path;

		if (Application.platform == RuntimePlatform.WindowsEditor) {
			path = Application.dataPath + "/Raw/WorldData/";

			DirectoryInfo dir = new DirectoryInfo(path);
			// In the editor, the count is the number of XML files in the raw world folder, raised
			// to the user folder's count if that is larger.
			worldCount = dir.GetFiles("*.xml").Length;

			path = Application.dataPath + "/../../Documents/LostCubes/WorldData/";

			dir = new DirectoryInfo(path);
			if (dir.Exists) {
				int userWorldCount = dir.GetFiles("*.xml").Length;
				if (userWorldCount > worldCount) {
					worldCount = userWorldCount;
				}
			}
		} else if (Application.platform == RuntimePlatform.Android) {			
			//********** ANDROID ****************
			string appBundleWorldHeader = XML.LoadAppBundleXML("WorldHeader.xml");

			if(appBundleWorldHeader != string.Empty) {
				Utils.LogWarning("WorldDataManager:ResetToDefault Enter new World Count ");

				WorldHeader newHeader = XML.DeserializeObject(appBundleWorldHeader, "WorldHeader") as WorldHeader;

				worldCount = newHeader.worldCount;
				worldMap = newHeader.worldMap;

				// Reuses the existing array when its length already matches the new count.
				if(_worldMap == null || _worldMap.Length != worldCount) {
					_worldMap = new int[worldCount];
				}
				string[] currentWorldMapArray = newHeader.worldMap.Split(',');	
				for (int i = 0; i < worldCount; i++) {		
					_worldMap[i] = int.Parse(currentWorldMapArray[i]);		
				}
				newHeader = null;
				appBundleWorldHeader = null;
			} else {
				worldCount = 0;
				// Reads the streaming asset file list from inside the APK and counts the lines
				// that name an xml file under a worlddata folder.
				WWW wwwLocal = new WWW("jar:file://" + Application.dataPath + "!/assets/StreamAsset_FileList.txt");
                // Blocks until the read finishes.
                while(	!wwwLocal.isDone ){	}
				path = Application.persistentDataPath + "/StreamAsset_FileList.txt";

				string[] splitString = wwwLocal.text.Split( new string[] {"\r\n", "\n"}, System.StringSplitOptions.RemoveEmptyEntries);
				wwwLocal.Dispose();
				foreach(string line in splitString) {
					// Matching ignores case and expects backslash separators in the list.
					if(line.ToLowerInvariant().Contains(@"\worlddata\") && line.ToLowerInvariant().Contains(@".xml")) {
						worldCount++;
						Utils.LogWarning("WorldDataManager:ResetToDefault worldCount: "+worldCount);
					}
				}

				path = Application.persistentDataPath + "/WorldData/";

				DirectoryInfo dir = new DirectoryInfo(path);
				if (dir.Exists) {
					Utils.LogWarning("WorldDataManager:ResetToDefault Dir: "+path+" Exist");
					int userWorldCount = dir.GetFiles("*.xml").Length;
					if (userWorldCount > worldCount) {
						worldCount = userWorldCount;
					}
				}
			}
		} else {
			//***************** iPhone *************************
			string appBundleWorldHeader = XML.LoadAppBundleXML("WorldHeader.xml");

			if(appBundleWorldHeader != string.Empty) {
				WorldHeader newHeader = XML.DeserializeObject(appBundleWorldHeader, "WorldHeader") as WorldHeader;

				worldCount = newHeader.worldCount;
				worldMap = newHeader.worldMap;

				if(_worldMap == null || _worldMap.Length != worldCount) {
					_worldMap = new int[worldCount];
				}
				string[] currentWorldMapArray = newHeader.worldMap.Split(',');	
				for (int i = 0; i < worldCount; i++) {		
					_worldMap[i] = int.Parse(currentWorldMapArray[i]);		
				}
				newHeader = null;
				appBundleWorldHeader = null;
			} else {
				// Without a bundled header, counts the XML files in the streaming assets world
				// folder and keeps the larger of that and the user folder's count.
				path = Application.streamingAssetsPath + "/WorldData/";
 
 				DirectoryInfo dir = new DirectoryInfo(path);
				worldCount = dir.GetFiles("*.xml").Length;

				path = Application.persistentDataPath + "/WorldData/";

				dir = new DirectoryInfo(path);
				if (dir.Exists) {
					int userWorldCount = dir.GetFiles("*.xml").Length;
					if (userWorldCount > worldCount) {
						worldCount = userWorldCount;
					}
				}
			}
		}
	}
}

public class WorldDataManager {
	/// <summary>
	/// Replaced by LoadHeader's result; this first instance is only used until a header is loaded.
	/// </summary>
	static WorldHeader worldHeader = new WorldHeader();
	/// <summary>
	/// Indexed by world slot and re-sized to worldCount whenever the header is loaded or reset.
	/// </summary>
	static WorldData[] worldData;

	public static void Init () {
		// will ignore saved game, load default
		if(Main.debugGenerateAllData) {
			// With debug generation on, the count comes from the default header, and every world
			// is generated rather than loaded, then saved over the user files.
			worldHeader.ResetToDefault();
			SaveHeader();
			worldData = new WorldData[worldCount];
			DebugGenerateDefault();
			Save();
		} else {
			// 1st try to load world data & header from user XML
			bool headerFound = LoadHeader();
			bool worldDataLoaded = false;

			if(headerFound) {
				worldDataLoaded = Load();
			}

			// Load data from app bundle if needed
			if(VersionControl.inst.hasNewUpdates || ! headerFound || ! worldDataLoaded ) {
				worldHeader.ResetToDefault();
				SaveHeader();
				worldData = new WorldData[worldCount];
				ResetToDefault();
				Save();
			}
		}
	}

	[XmlIgnore]
	public static int worldCount {
		get {return worldHeader.worldCount;}
	}

	/// <summary>
	/// Prefers the user header, falling back to the bundled one and copying it into user storage.
	/// Returns true only when the header has a non-empty worldMap.
	/// </summary>
	static bool LoadHeader() {
		// 1st try to load WorldHeader.xml from user
		string userXML = XML.LoadUserXML("WorldHeader.xml");
		bool loadFromAppBundle = false;

		if(userXML == string.Empty) {
			userXML = XML.LoadAppBundleXML("WorldHeader.xml");
			loadFromAppBundle = true;
		}

		if(userXML != string.Empty) {
			// If the cast fails, a fresh empty header is used, so worldCount becomes 0.
			worldHeader = XML.DeserializeObject(userXML, "WorldHeader") as WorldHeader ?? new WorldHeader();
			// The array is sized from worldCount before Init parses the map.
			worldData = new WorldData[worldCount];
			
			worldHeader.Init();

			// if there are data from app bundle, save it to user file 
			if(loadFromAppBundle) {
				SaveHeader();
			}

			return worldHeader != null && worldHeader.worldMap != null && worldHeader.worldMap != string.Empty;
		} else {
			// Marks the header as having no map.
			worldHeader.worldMap = string.Empty;
			return false;
		}
	}
	
	public static void SaveHeader() {
		string s = XML.SerializeObject(worldHeader, "WorldHeader");
		XML.CreateUserXML("WorldHeader.xml", s);
	}

	/// <summary>
	/// Stops at the first world that has no user file or whose data is not valid.
	/// </summary>
	static bool Load() {
		for(int i = 0; i < worldCount; i++) {
			if(LoadWorld(i) == null || !worldData[i].isValid) {
				return false;
			}
		}

		return true;
	}

	static void Save() {
		for(int i = 0; i < worldCount; i++)
			SaveWorld(i);
	}

	static WorldData LoadWorld(int id) {
		string dir = "WorldData/WORLD";
		// Files are numbered from one, so id 0 is WORLD1.xml.
		string userXML = XML.LoadUserXML(dir + (id + 1).ToString() + ".xml");

		if(userXML != string.Empty){
			// Stores the result in worldData as well as returning it; a failed cast stores null.
			return worldData[id] = XML.DeserializeObject(userXML, "WorldData") as WorldData;
		} else{
			return null; // no save game
		}
	}

	public static void SaveWorld(int id) {
		string s = XML.SerializeObject(worldData[id], "WorldData");
		XML.CreateUserXML("WorldData/WORLD" + (id + 1).ToString() + ".xml", s);
	}

	/// <summary>
	/// Bundled data takes priority over the user save. A missing productId gets a default for each
	/// world, which is empty for world 0.
	/// </summary>
	public static WorldData ResetWorldToDefault(int id) {		
		Utils.LogWarning("Reset world data WORLD" + (id + 1).ToString() + " to default");
		string appBundleWorldData = XML.LoadAppBundleXML("WorldData/WORLD" + (id + 1).ToString() + ".xml");

		if(appBundleWorldData != string.Empty) {
			worldData[id] = XML.DeserializeObject(appBundleWorldData, "WorldData") as WorldData;
			if(worldData[id].productId == null) {
				worldData[id].productId = id > 0 ? "ppl.unity.lostcubes.World" + (id + 1).ToString() : string.Empty;
			}
			return worldData[id];
		} else {
			// Falls back to the user save when the bundle lacks the file, and returns null if
			// neither exists.
			string userSaveXML = XML.LoadUserXML("WorldData/WORLD" + (id + 1).ToString() + ".xml");

			if(userSaveXML != string.Empty) {
				worldData[id] = XML.DeserializeObject(userSaveXML, "WorldData") as WorldData;
				if(worldData[id].productId == null) {
					worldData[id].productId = id > 0 ? "ppl.unity.lostcubes.World" + (id + 1).ToString() : string.Empty;
				}
				return worldData[id];
			} else {
				return null;
			}
		}
	}

	public static void ResetToDefault() {
		for(int i = 0; i < worldCount; i++)
			worldData[i] = ResetWorldToDefault(i);
	}

	public static void DebugGenerateDefault() {
		for(int w = 0; w < worldCount; w++) {
			if(worldData[w] == null) worldData[w] = new WorldData();
			Utils.LogWarning("Debug generate default world data WORLD" + w.ToString());
			worldData[w].DebugGenerateDefault(w, "DEBUG_WORLD" + w.ToString());
		}
	}

	/// <summary>
	/// id is a slot in the header map. For example, with worldMap "2,1", id 0 returns worldData[1].
	/// </summary>
	public static WorldData WorldData(int id) {
		Utils.LogWarning("WorldDataManager.WorldData Length: "+worldData.Length);
		Utils.LogWarning("WorldDataManager.WorldData : "+id);
		return worldData[WorldMap(id)];
	}
	
	/// <summary>
	/// Converts the one-based map entry to a zero-based index into worldData.
	/// </summary>
	public static int WorldMap(int id) {
		return worldHeader._worldMap[id] - 1;
	}

	/// <summary>
	/// Indexes worldData directly, without going through the map.
	/// </summary>
	public static WorldData NonMappedWorldData(int id) {
		return worldData[id];
	}
}
