/*
 * Keeps downloadable content in step with a web service. CheckNewVersion first reconciles the
 * VersionData saved in the user's VersionUCM.xml with the copy shipped in the app bundle. The
 * CheckWebVersion coroutine then asks the service about the stored lastUpdate and keeps its JSON
 * reply. Once initialized is true, UpdateDataFromWeb applies listed resources through
 * UCMUpdateParser, and VerifyLocalUpdate writes latestUpdate, an advanced seed and the app version
 * back to the user file.
 */
using UnityEngine;
using System.Collections;
using LitJson;

public class VersionData
{
	public string lastUpdate;
	public int seed;
	public string versionId;
}

public class VersionControl : MonoBehaviour
{
	public static VersionControl inst;
    private bool _initialized = false;
    private bool _hasNewUpdate = false;
    private JsonData _jsonData;
	
	/// <summary>
	/// The latest known content stamp. It starts as "0" and is replaced by the bundle's lastUpdate
	/// or the web reply's LastVersion.
	/// </summary>
	string latestUpdate= "0";
    public static string CURRENT_VERSION = "1.3.1";

    VersionData _userVersion = new VersionData();
    void Awake()
    {
        inst = this;
        DontDestroyOnLoad(gameObject);
    }

    public void CheckNewVersion()
    {
        LoadUserVersionData();
        StartCoroutine(CheckWebVersion());

    }

    public bool initialized
    {
        get
        {
            return _initialized;
        }
    }
    
    public bool hasNewUpdates
    {
        get
        {
            return _hasNewUpdate;
        }
    }

    IEnumerator CheckWebVersion()
    {
        // The query carries the stored lastUpdate.
        WWW www = new WWW("http://ucm.content.example/ContentVersionAPI/LostCubesForAndroid?currentVersion="+_userVersion.lastUpdate);
        float timeElapsed = 0, startTime = Time.time;
        // Polls every 0.05 s, giving up after about 5 s or as soon as an error is reported.
        while(timeElapsed < 5 && !www.isDone && www.error == null)
        {
			Utils.LogWarning("VersionControl:CheckWebVersion : IsNotDone");
            yield return new WaitForSeconds(0.05f);
			Utils.LogWarning("VersionControl:CheckWebVersion timeElapsed:"+timeElapsed);
            timeElapsed = Time.time - startTime;
        }
        if( www.isDone )
        {
            if(www.error == null)
            {
                Utils.LogWarning("Loaded following JSON string" + www.text);
                try 
                {
					_jsonData = JsonMapper.ToObject(www.text);
					// If parsing fails or LastVersion is missing, latestUpdate keeps its earlier
					// value.
					inst.latestUpdate = _jsonData["LastVersion"].ToString();

                }
                catch 
                {
                    Utils.LogWarning("ERROR: Cannot access json key");
                }
                
                Utils.LogWarning(inst.latestUpdate);
                Utils.LogWarning("Has new update:"+_hasNewUpdate);
            }
            else
            {
                Utils.LogWarning("ERROR: UCM Update - " + www.error);
                
            }
        }
        else
        {
            Utils.LogWarning("WARNING: UCM Update - Timeout looking up data");
            
        }
        // Reached on success, error and timeout alike, so callers waiting on initialized proceed
        // whatever the outcome.
        www.Dispose();
        _initialized = true;
    }

    //This can be set true again after the check
    public bool UpdateDataFromWeb()
    {
        // The reply is consumed once, so a second call returns false until a new check stores one.
        _hasNewUpdate = false;

        if(_jsonData != null)
        {
            try 
            {
                // A missing key or a HasUpdate that is not a boolean string goes to the catch and
                // returns false.
                if(bool.Parse(_jsonData["HasUpdate"].ToString()))
                {
                    for(int i=0; i < _jsonData["ResourceList"].Count; i++)
                    {
                        UCMUpdateParser.UpdateResource(_jsonData["ResourceList"][i]);
                    }
					// This will clear this to default 0, no new update this time.
					_jsonData = null;
					return true;
                }
            }
            catch 
            {
                Utils.LogWarning("ERROR: Cannot access json key");
            }
            Debug.LogWarning("UpdateDataFromWeb : No Resource Update");
            _jsonData = null;
            return false;
        }
		else
			return false;
    }

	public int seed
	{
		get
		{
			return _userVersion.seed;
		}
	}

	public void VerifyLocalUpdate()
	{
        _userVersion.lastUpdate = inst.latestUpdate;
		// Adding the frame count changes the saved seed on each verification.
		_userVersion.seed += Time.frameCount; 

        // A new app version clears wroteReview and saves user info.
        if(_userVersion.versionId != VersionControl.CURRENT_VERSION)
        {
            _userVersion.versionId = VersionControl.CURRENT_VERSION;
            Main.inst.userInfo.wroteReview = false;
            UserInfoManager.Save();
        }

		SaveUserVersionData();

    }
    
    private void SaveUserVersionData()
    {
		string xmlData = XML.SerializeObject(_userVersion,"VersionData");
		XML.CreateUserXML("VersionUCM.xml",xmlData);
    }

    /// <summary>
    /// If the bundle XML is empty, the defaults stay, lastUpdate takes latestUpdate and an update
    /// is flagged. A bundle without a user file is adopted whole and flagged. With both, a higher
    /// bundle versionId replaces lastUpdate and flags an update. Otherwise a numerically higher
    /// bundle lastUpdate ("12" over "10") is copied without flagging. A parse error falls back to
    /// latestUpdate and flags.
    /// </summary>
    private void LoadUserVersionData()
    {
		string xmlUserData = XML.LoadUserXML("VersionUCM.xml");
		string xmlBundleData = XML.LoadAppBundleXML("VersionUCM.xml");


		if (xmlBundleData != string.Empty) 
		{
            try
            {
                // Get the bundle version data
                VersionData bundleData = XML.DeserializeObject(xmlBundleData, "VersionData") as VersionData;
                if (xmlUserData != string.Empty)
                {
                    try
                    {
                        // Get the user version data
                        _userVersion = XML.DeserializeObject(xmlUserData, "VersionData") as VersionData ?? new VersionData();
                        VersionStringComparer comparer = new VersionStringComparer();
                        // Compare returns 1 when the bundle's versionId is the higher one.
                        if (comparer.Compare(bundleData.versionId, _userVersion.versionId) == 1)
                        {
                            _userVersion.lastUpdate = inst.latestUpdate = bundleData.lastUpdate;
                            _hasNewUpdate = true;
                        }
                        else if (System.Convert.ToSingle(bundleData.lastUpdate) > System.Convert.ToSingle(_userVersion.lastUpdate))
                        {
                            _userVersion.lastUpdate = bundleData.lastUpdate;
                            inst.latestUpdate = bundleData.lastUpdate;

                        }
                    }
                    catch
                    {
                        _userVersion.lastUpdate = inst.latestUpdate;
                        _hasNewUpdate = true;
                    }

                }
                else
                {
                    _userVersion = XML.DeserializeObject(xmlBundleData, "VersionData") as VersionData;
                    _hasNewUpdate = true;
                }
            }
            catch 
            { 
                _userVersion.lastUpdate = inst.latestUpdate; 
                _hasNewUpdate = true; 
            }
		} 
		else 
		{
			_userVersion.lastUpdate = inst.latestUpdate;
            _hasNewUpdate = true;
        }
    }
}
