/*
 * Stores board paths as text and loads board files. PathData packs a path's points into a string
 * "count:v1,v2,..." where each value is (x << 16) | y, and unpacks it through the points property;
 * BoardData keeps up to 15 such paths. BoardHeader counts the board XML files shipped for each of
 * ten board sizes. BoardDataManager caches that header and single boards in user storage, falls
 * back to the app bundle on a miss and writes bundled data back to user storage. The static
 * boardData instance is reused and overwritten by every load.
 */
using System;
using System.Collections.Generic;


public class PathData
{
	public string _data;

	public PathData()
	{
	}

	public void Setup(int [,] p)
	{
		// The array is expected as N rows of two ints; Length counts all 2N cells, so halving it
		// gives N.
		int numPoints = p.Length >> 1;

		_data = numPoints.ToString() + ":";

		//
		// pack points
		//
		for (int i = 0;i < numPoints;i++)
		{
			// x goes into the high 16 bits and y into the low ones: (2,4) becomes 131076. Both
			// values must lie in 0..65535 for the points getter to recover them.
			_data += ( (p[i,0] << 16) | p[i,1] ).ToString();
			if (i < (numPoints - 1))
			{
				_data += ",";
			}
		}
	}

    /// <summary>
    /// Orders points into a chain in which each point is adjacent to the next, growing it at either
    /// end; points that fit neither end are retried in later passes. With A, C, B where only A–B
    /// and B–C are adjacent, A starts the chain, C waits in tempPoints, B is appended, and the next
    /// pass appends C. The caller's list is cleared.
    /// </summary>
    private List<Point> ValidatePoints(List<Point> points)
    {
        List<Point> orderedPoints = new List<Point>();
        List<Point> tempPoints = new List<Point>();
        foreach (Point p in points)
        {
            if (orderedPoints.Count == 0)
            {
                orderedPoints.Add(p);
                continue;
            }
            if (p.IsAdjacent(orderedPoints[orderedPoints.Count - 1]))
            {
                orderedPoints.Add(p);
                continue;
            }

            if (p.IsAdjacent(orderedPoints[0]))
            {
                orderedPoints.Insert(0, p);
                continue;
            }

            tempPoints.Add(p);
        }

        if (tempPoints.Count > 0)
        {
            List<Point> pointsToRemove = new List<Point>();

            while (tempPoints.Count > 0)
            {
                foreach (Point p in tempPoints)
                {
                    if (p.IsAdjacent(orderedPoints[0]))
                    {
                        orderedPoints.Insert(0, p);
                        pointsToRemove.Add(p);
                    }
                    else
                    {
                        if (p.IsAdjacent(orderedPoints[orderedPoints.Count - 1]))
                        {
                            orderedPoints.Add(p);
                            pointsToRemove.Add(p);
                        }
                    }
                }

                // Removal is deferred because changing tempPoints inside its own foreach would
                // throw.
                foreach (Point pr in pointsToRemove)
                    tempPoints.Remove(pr);
                pointsToRemove.Clear();
            }
        }

        points.Clear();
        return orderedPoints;
    }

	public void Setup(List<Point> points)
	{
		int numPoints = points.Count;

		_data = numPoints.ToString() + ":";

		//
		// pack points
		//
        Point p;
		for (int i = 0;i < numPoints;i++)
		{
            p = points[i];
			// Level cells start at 1, so each coordinate is shifted down by one first: Point (3,5)
			// is stored as (2 << 16) | 4 = 131076, giving "1:131076" for a one-point path.
			_data += ( ((p.X - 1) << 16) | (p.Y - 1) ).ToString();
			if (i < (numPoints - 1))
			{
				_data += ",";
			}
		}
	}

	public void Reset()
	{
		// Same as a path with zero points; the points getter then returns null.
		_data = "0:";
	}

	public int[,] points
	{
		get
		{
			// Decodes _data; "1:131076" yields one row [2, 4]. The part after the colon is read
			// only when the count is above zero.
			string[] strArraysNumPointsThenData = _data.Split(':');

			//
			// number of points
			//
			int numPoints = int.Parse(strArraysNumPointsThenData[0]);
			if (numPoints > 0)
			{
				string[] strDataArray = strArraysNumPointsThenData[1].Split(',');
				int[,] points = new int[numPoints,2];

				int tmpData;
				for (int i = 0;i < numPoints;i++)
				{
					tmpData = int.Parse(strDataArray[i]);
					points[i,0] = tmpData >> 16;
					points[i,1] = tmpData & 0xffff;
				}

				return points;
			}

			return null;
		}
	}
}

public class BoardData
{
	public static int MAX_BOARD_PATHS = 15;
	public BOARD_TYPE type;
	public string id;
	public int pathCount;
	/// <summary>
	/// All 15 PathData objects are created up front, so Setup and Reset can be called on any slot
	/// without null checks.
	/// </summary>
	public PathData[] paths = new PathData[MAX_BOARD_PATHS];

	public BoardData()
	{
		for (int i = 0;i < MAX_BOARD_PATHS;i++)
		{
			paths[i] = new PathData();
		}
	}

	public void Reset()
	{
		for (int i = 0;i < MAX_BOARD_PATHS;i++)
		{
			paths[i].Reset();
		}

		id = string.Empty;
		pathCount = 0;
	}

	public void AddPath(int[,] path)
	{
		// Fills the next slot; pathCount must stay below MAX_BOARD_PATHS or the array index
		// throws. Reset sets it back to 0.
		paths[pathCount++].Setup(path);
	}

    public void AddPath(List<Point> points)
    {
        paths[pathCount++].Setup(points);
    }
}

public class BoardTypeHeader
{
	public int boardCount;
	public int boardReady;

	public BoardTypeHeader()
	{
	}
}


public class BoardHeader
{
	/// <summary>
	/// One header per board size: slot i matches BOARD_TYPE.SIZE_5 + i, which is board size 5 + i.
	/// </summary>
	public BoardTypeHeader[] typeHeader = new BoardTypeHeader[10];

	public BoardHeader()
	{
	}

	/// <summary>
	/// boardReady becomes the number of board files found for each size, counted differently per
	/// platform, while boardCount is set to WorldData.MAX_WORLD_GAMEBOARD.
	/// </summary>
	public void ResetToDefault()
	{
		for (int i = 0;i < typeHeader.Length;i++)
		{
			typeHeader[i] = new BoardTypeHeader();
			typeHeader[i].boardCount = WorldData.MAX_WORLD_GAMEBOARD;

			string path = string.Empty;

			if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				path = UnityEngine.Application.dataPath + "/Raw/BoardData/" + ((BOARD_TYPE)((int)BOARD_TYPE.SIZE_5 + i)).ToString() + "/";
				System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(path);

				typeHeader[i].boardReady = directoryInfo.GetFiles("*.xml").Length;
			}
			else if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
			{
				// On Android the bundled files are inside the package, so a file list is read from
				// there instead; the empty loop blocks the calling thread until the read finishes.
				UnityEngine.WWW www = new UnityEngine.WWW("jar:file://" + UnityEngine.Application.dataPath + "!/assets/StreamAsset_FileList.txt");
				while (!www.isDone) { }
				
				path =  UnityEngine.Application.persistentDataPath + "/StreamAsset_FileList.txt";

				string[] lines = www.text.Split(new string[] { "\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries);
				www.Dispose();
				List<string> boardFiles = new List<string>();
				foreach (var line in lines)
				{
					// Counts entries naming this size and an .xml file, compared in lower case; i
					// = 2 looks for "size_7".
					if (line.ToLowerInvariant().Contains("size_"+(5+i)) && line.ToLowerInvariant().Contains(".xml"))
					{
						boardFiles.Add(line);
					}
				}
				typeHeader[i].boardReady = boardFiles.Count;
			}
			else
			{
				path =  UnityEngine.Application.streamingAssetsPath + "/BoardData/" + ((BOARD_TYPE)((int)BOARD_TYPE.SIZE_5 + i)).ToString() + "/";
				System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(path);

				typeHeader[i].boardReady = directoryInfo.GetFiles("*.xml").Length;
			}
		}
	}
}


public class BoardDataManager
{
	static BoardHeader boardHeader = new BoardHeader();
    public delegate void callback();

    public static BoardData boardData = new BoardData();

    static List<int> randomSeed = new List<int>();

	public static void Init()
	{
		//Try load cache board header
		if (VersionControl.inst.hasNewUpdates || LoadHeader() == false || Main.debugGenerateAllData == true)
		{
			// The header is rebuilt when an update is flagged, when no readable cached header
			// exists, or in debug mode; with an update flagged, LoadHeader is not called at all.
			// The rebuilt header is saved, and cached board XML is deleted only for updates.
			boardHeader.ResetToDefault();

			SaveHeader();
			
			if (VersionControl.inst.hasNewUpdates)
			{
				DeleteAllCacheBoardData();
			}
		}
	}

	public static void SaveHeader()
	{
		string dataString = XML.SerializeObject(boardHeader, "BoardHeader");
		XML.CreateUserXML("BoardHeader.xml", dataString);
	}

	/// <summary>
	/// Returns false and keeps the current header when the file is missing (empty string) or fails
	/// to deserialize.
	/// </summary>
	static bool LoadHeader()
	{
		string dataString = XML.LoadUserXML("BoardHeader.xml");
		if (dataString != string.Empty)
		{
			BoardHeader header = XML.DeserializeObject(dataString, "BoardHeader") as BoardHeader;

			if (header == null)
			{
				return false;
			}

			boardHeader = header;
			return true;
		}

		return false;
	}

	public static BoardData LoadBoardData(BOARD_TYPE boardType, int boardId)
	{
		Main.inst.userInfo.boardType = boardType;
		Main.inst.userInfo.boardId = boardId;

		// Ids are padded to four digits: board 7 of SIZE_5 is "BoardData/SIZE_5/0007.xml".
		string boardPath = "BoardData/" + boardType.ToString() + "/" + boardId.ToString("0000") + ".xml";
		string dataString = XML.LoadUserXML(boardPath);
		bool isNewCopyCache = false;
		// An empty result means there is no user copy, so the bundled copy is tried and marked for
		// caching.
		if (dataString == string.Empty)
		{
			dataString = XML.LoadAppBundleXML(boardPath);
			isNewCopyCache = true;
		}
		
		if (dataString != string.Empty)
		{
			BoardData data = XML.DeserializeObject(dataString, "BoardData") as BoardData;

			// If nothing loads or parses, the previous boardData is returned unchanged.
			if (data != null)
			{
				boardData = data;
				if (isNewCopyCache == true)
				{
					// SaveBoardData names the file from the loaded data's own type and id fields,
					// not from the arguments.
					SaveBoardData();
				}
			}
		}

		return boardData;
	}

    public static System.Collections.IEnumerator RandomBinaryBoardData(UnityEngine.MonoBehaviour mono, callback onFinishedCallback = null)
    {
        boardData.Reset();

        int boardSize = Main.inst.selectedSize;

        if (Main.inst.randomSize)
        {
            // Screen width in inches. Random.Range over ints excludes its maximum, so screens
            // wider than 3 inches get sizes 5 to 11 and others 5 to 8.
            float deviceWidth = UnityEngine.Screen.width / UnityEngine.Screen.dpi;
            boardSize = UnityEngine.Random.Range(5, (deviceWidth > 3f) ? 12 : 9);
            Utils.LogWarning("Screen width: " + deviceWidth + " inches");
            Utils.LogWarning("Random size: " + boardSize);
        }

        // Board types are offset by 5: size 7 becomes type 2.
        Main.inst.userInfo.boardType = (BOARD_TYPE)(boardSize - 5);

        int random = UnityEngine.Random.Range(1, 1000);

        UnityEngine.Debug.Log("Random Board number : " + random + " Size :" + Main.inst.userInfo.boardType.ToString());
        LoadBinaryBoardData(Main.inst.userInfo.boardType, random);

        // Without a callback the coroutine ends without yielding; with one, the popup flag is
        // cleared and the callback runs one frame later.
        if (onFinishedCallback != null)
        {
            //Reset state
            Main.inst.gameState &= ~Main.GS_POPUP_WORLD_SIZE;
            yield return 0;
            onFinishedCallback();
        }
    }

    static void SaveBinaryBoardData(byte[] data)
    {
        // One binary file holds every board of a size, so the cache file is keyed by type alone.
        string boardPath = "BoardData/BinaryBoard/" + Main.inst.userInfo.boardType.ToString() + ".dat";
        DAT.CreateUserDAT(boardPath, data);
    }

    static BoardData LoadBinaryBoardData(BOARD_TYPE boardType, int boardId)
    {
        Main.inst.userInfo.boardType = boardType;
        Main.inst.userInfo.boardId = boardId;

        string boardPath = "BoardData/BinaryBoard/" + boardType.ToString() + ".dat";
        byte[] binaryData = DAT.LoadUserDAT(boardPath);
        bool isNewCopyCache = false;
        if (binaryData == null)
        {
            binaryData = DAT.LoadAppBundleDAT(boardPath);
            isNewCopyCache = true;
        }

        if (binaryData != null)
        {
            boardData.Reset();
            LevelGenerator.BLevel binaryLevel = LevelGenerator.BinaryLoad.ReadLevel(binaryData, boardId);
            // Draws new random indexes until the level has at most 15 lines, so every line fits a
            // BoardData slot.
            while (binaryLevel.Lines.Count > BoardData.MAX_BOARD_PATHS)
            {
                Utils.LogWarning("Board paths is more than max board paths");
                int newIndex = UnityEngine.Random.Range(1, 1000);
                binaryLevel = LevelGenerator.BinaryLoad.ReadLevel(binaryData, newIndex);
            }

            foreach (LevelGenerator.BLine lines in binaryLevel.Lines)
            {
                String pointInLine = "AddLine:\n";
                // The list overload shifts points to zero-based coordinates before packing.
                boardData.AddPath(lines.Points);

                foreach (Point point in lines.Points)
                {
                    pointInLine += "PointX :" + point.X + "PointY :" + point.Y + "\n";
                }
                UnityEngine.Debug.Log(pointInLine);

            }

            if (binaryData != null)
            {
                if (isNewCopyCache == true)
                {
                    SaveBinaryBoardData(binaryData);
                }
            }
        }

        return boardData;
    }

    static void SaveBoardData()
	{
		string boardPath = "BoardData/" + boardData.type.ToString() + "/" + boardData.id + ".xml";
		string dataString = XML.SerializeObject(boardData, "BoardData");
		XML.CreateUserXML(boardPath, dataString);
	}

	static void DeleteAllCacheBoardData()
	{
		// Deletes only .xml boards under each of the ten size folders in persistentDataPath;
		// binary .dat caches stay.
		string userPath = UnityEngine.Application.persistentDataPath + "/";
        Utils.LogWarning("BoardDataManager::DeleteAllCacheBoardData userPath==" + userPath);
		for (BOARD_TYPE boardType = BOARD_TYPE.SIZE_5;(int)boardType < 10;++boardType)
		{
			string dataPath = "BoardData/" + boardType.ToString() + "/";
            Utils.LogWarning("BoardDataManager::DeleteAllCacheBoardData dataPath==" + dataPath);
			if (System.IO.Directory.Exists(userPath + dataPath))
			{
				System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(userPath + dataPath);
				System.IO.FileInfo[] xmlfiles = directoryInfo.GetFiles("*.xml");
				for (int i = 0;i < xmlfiles.Length;i++)
				{
					Utils.LogWarning("deleting: " + xmlfiles[i].ToString());
					System.IO.File.Delete(xmlfiles[i].FullName);
				}
			}
		}
	}

	public static bool IsBoardTypeValid(BOARD_TYPE boardType)
	{
		// Reads the header built by ResetToDefault or loaded from cache; boardType must be below
		// 10.
		return boardHeader.typeHeader[(int)boardType].boardReady > 0;
	}

	public static int GetBoardCount(BOARD_TYPE boardType)
	{
		return boardHeader.typeHeader[(int)boardType].boardReady;
	}
}
