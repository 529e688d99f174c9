/*
 * Shows a locally built banner under advertisementPrefab, chosen by screen aspect ratio, and opens
 * the URL held by Main when the banner's ClickItem reports a click.
 */
using UnityEngine;

public class DefaultAd : MonoBehaviour {

    public GameObject AdBanner320x50;
    public GameObject AdBanner640x100;
    public GameObject AdBanner728x90;
    GameObject advertisementObject;
    public Transform advertisementPrefab;

    ClickItem clickAd;
    // Use this for initialization
    void Start ()
    {

    }
    public void DisplayAd()
    {
        // The banner spawns Screen.height above the anchor and 35 lower in z, then is parented and
        // scaled by APP_SCALE.
        Vector3 spawnpos = advertisementPrefab.position;
        spawnpos.z -= 35;
        spawnpos.y += Screen.height;

        // Ratios other than 16:9 and 3:2 get 728x90, and 16:9 gets 640x100. 3:2 gets 320x50 only
        // at exactly 320 pixels wide, and 640x100 otherwise.
        if (Device.aspectRatio != ASPECT_RATIO.RATIO16_9 && Device.aspectRatio != ASPECT_RATIO.RATIO3_2)
            advertisementObject = Instantiate(AdBanner728x90, spawnpos, Quaternion.identity) as GameObject;
        else if (Device.aspectRatio == ASPECT_RATIO.RATIO16_9)
            advertisementObject = Instantiate(AdBanner640x100, spawnpos, Quaternion.identity) as GameObject;
        else if (Device.aspectRatio == ASPECT_RATIO.RATIO3_2)
        {
            if (Screen.width == 320)
                advertisementObject = Instantiate(AdBanner320x50, spawnpos, Quaternion.identity) as GameObject;
            else
                advertisementObject = Instantiate(AdBanner640x100, spawnpos, Quaternion.identity) as GameObject;
        }
        
        advertisementObject.transform.parent = advertisementPrefab;
        advertisementObject.transform.localScale = new Vector3( Main.APP_SCALE,  Main.APP_SCALE, 1);

        clickAd = advertisementObject.GetComponent<ClickItem>();
    }
    public void RemoveAd()
    {
        Destroy(advertisementObject);
    }
    /// <summary>
    /// Returns false until DisplayAd has set clickAd; true means the click was consumed and the URL
    /// opened.
    /// </summary>
    public bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
    {
        if(clickAd!= null && clickAd.ProcessInput(pressed, hold, released, ray))
        {
            Application.OpenURL(Main.URL_FACEBOOK);
            return true;
        }
        return false;
    }
}
