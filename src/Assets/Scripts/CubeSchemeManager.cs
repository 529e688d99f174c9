/*
 * Holds ten cube schemes in a static array and keeps each in step with its own XML file under
 * CubeScheme/ in the user folder, named by the zero-padded id. Init fills every slot in one of
 * three ways: it generates random debug data and saves it, or it loads the user file, or, when
 * updates are flagged or loading fails, it takes the app-bundle copy and writes that back to the
 * user folder. Slots stay null until Init or a reset fills them.
 */
using UnityEngine;

public class CubeSchemeManager
{

    /// <summary>
    /// Sizes both the array and the Init loop, so changing cubeSchemeCount alone changes neither.
    /// </summary>
    private static int CUBE_SCHEME_COUNT = 10;
    public static int cubeSchemeCount = CUBE_SCHEME_COUNT;
    public static CubeScheme[] schemes = new CubeScheme[CUBE_SCHEME_COUNT];

    public static void Init()
    {
        // Read once before the loop, so all ten slots follow the same branch.
        bool checkForUpgrade = VersionControl.inst.hasNewUpdates;
        for (int i = 0; i < CUBE_SCHEME_COUNT; i++)
        {
			if (Main.debugGenerateAllData)
			{
				DebugGenerateDefaultScheme(i);
				SaveScheme(i);
			}
			else
			{
				// Because of short-circuit evaluation, a pending update skips LoadScheme, and the
				// user file is then overwritten by the bundle version.
				if (checkForUpgrade || !LoadScheme(i))
				{
					// When the bundle file is empty, the slot is left as it is, and SaveScheme
					// writes whatever the slot already holds.
					ResetToDefaultScheme(i);
					SaveScheme(i);
				}
			}
        }
    }

    static void DebugGenerateDefaultScheme(int id)
    {
        Utils.LogWarning("Debug generate default cube scheme " + id.ToString("0000") + " data");
        CubeScheme scheme = new CubeScheme();
        // Scheme 0 gets elements in enum order; every other scheme gets a random draw with no
        // element repeated.
        if (id == 0)
        {
            for (int i = 0; i < CubeScheme.CUBE_INFO_COUNT; i++)
            {
                // Enum arithmetic gives slot i the i-th value counting from FIRE, for example FIRE
                // for 0 and the next enum value for 1.
                ELEMENT element = ELEMENT.FIRE + i;
                // The integer Random.Range excludes its upper bound, so this value falls in 10–19.
                scheme.InitCubeInfo(i, element, element, Random.Range(10, 20));
                scheme.InitBehavior(i, ANIM_STATE.IDLE, 2000, 3500, 1500, 3000);
                scheme.InitBehavior(i, ANIM_STATE.ACTIVE, 1000, 2000, 500, 1500);
                scheme.InitBehavior(i, ANIM_STATE.CRAZY, 1, 1, 1, 500);
                scheme.InitBehavior(i, ANIM_STATE.CALM, 2000, 3500, 1500, 3000);
            }
        }
        else
        {
            ELEMENT[] element = RandElement(CubeScheme.CUBE_INFO_COUNT);
            for (int i = 0; i < CubeScheme.CUBE_INFO_COUNT; i++)
            {
                scheme.InitCubeInfo(i, element[i], element[i], Random.Range(10, 20));
                scheme.InitBehavior(i, ANIM_STATE.IDLE, 2000, 3500, 1500, 3000);
                scheme.InitBehavior(i, ANIM_STATE.ACTIVE, 1000, 2000, 500, 1500);
                scheme.InitBehavior(i, ANIM_STATE.CRAZY, 1, 1, 1, 500);
                scheme.InitBehavior(i, ANIM_STATE.CALM, 2000, 3500, 1500, 3000);
            }
        }
        schemes[id] = scheme;
    }

    /// <summary>
    /// Draws numElements distinct values from the pool FIRE..NUM_ELEMENT-1 without replacement, so
    /// numElements must not exceed that pool size.
    /// </summary>
    static ELEMENT[] RandElement(int numElements)
    {
        System.Collections.Generic.List<ELEMENT> allElements = new System.Collections.Generic.List<ELEMENT>();
        for (ELEMENT e = ELEMENT.FIRE; e < ELEMENT.NUM_ELEMENT; e++)
        {
            allElements.Add(e);
        }

        ELEMENT[] elements = new ELEMENT[numElements];
        for (int i = 0; i < numElements; i++)
        {
            elements[i] = allElements[Random.Range(0, allElements.Count)];
            // Pool values are unique, so this removes exactly the drawn value and rules out
            // duplicates.
            allElements.Remove(elements[i]);
        }

        return elements;
    }

    static void SaveScheme(int id)
    {
        // Serialize and save to User folder
        string xmlSerialization = XML.SerializeObject(schemes[id], "CubeScheme");
        // For id 3 the path is "CubeScheme/0003.xml".
        XML.CreateUserXML("CubeScheme/" + id.ToString("0000") + ".xml", xmlSerialization);
    }

    static bool LoadScheme(int id)
    {
        string xmlSerialization = XML.LoadUserXML("CubeScheme/" + id.ToString("0000") + ".xml");
        if (xmlSerialization != "")
        {
            // Deserialize to initialize data structure
            schemes[id] = XML.DeserializeObject(xmlSerialization, "CubeScheme") as CubeScheme;
            // A payload that doesn't deserialize to a CubeScheme leaves null, so the call returns
            // false and Init falls back to the bundle.
            return schemes[id] != null;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Changes memory only; it is Init that follows it with SaveScheme.
    /// </summary>
    public static void ResetToDefaultScheme(int id)
    {
        Utils.LogWarning("Reset cube scheme " + id.ToString("0000") + " to default");
        string xmlSerialization = XML.LoadAppBundleXML("CubeScheme/" + id.ToString("0000") + ".xml");
        if (xmlSerialization != "")
        {
            // Deserialize to initialize data structure
            schemes[id] = XML.DeserializeObject(xmlSerialization, "CubeScheme") as CubeScheme;
        }
    }
}
