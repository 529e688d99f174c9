using UnityEngine;

// Interstitials, the banner and video clips. No ad network answers on this device: every request is logged and
// answered "no ad", and the banner falls back to the house banner (DefaultAd). Nothing is asked while ads are removed.
public class AdsManager {
	public static string fluryKey = "LostCubesForAndroid";
	public static DefaultAd defaultAd;
	public static bool bannerShown = false;

	static bool adRemoved {
		get { return Main.inst != null && Main.inst.userInfo != null && Main.inst.userInfo.adRemoved; }
	}

	public static void Init() {
		bannerShown = false;
		Utils.LogWarning("AdsManager:Init()");
	}

	public static void Update() {
	}

	public static bool ProcessInput(bool pressed, bool hold, bool released, Ray screenToRay) {
		return bannerShown && defaultAd != null && defaultAd.ProcessInput(pressed, hold, released, screenToRay);
	}

	public static void RequestAndDisplayInterstitial(uint where) {
		if (adRemoved)
			return;
		Utils.LogWarning("AdsManager:RequestAndDisplayInterstitial(" + where + ") no ad");
	}

	public static void ShowAdBanner() {
		if (adRemoved || bannerShown)
			return;
		Utils.LogWarning("AdsManager:ShowAdBanner() no ad, house banner");
		if (defaultAd != null)
			defaultAd.DisplayAd();
		bannerShown = true;
	}

	public static void RemoveAdBanner() {
		if (!bannerShown)
			return;
		Utils.LogWarning("AdsManager:RemoveAdBanner()");
		if (defaultAd != null)
			defaultAd.RemoveAd();
		bannerShown = false;
	}

	public static void FetchFlurryClip() {
		if (!adRemoved)
			Utils.LogWarning("AdsManager:FetchFlurryClip() no clip");
	}

	public static bool IsVideoAvailable() {
		return false;
	}

	public static bool RequestVideo() {
		Utils.LogWarning("AdsManager:RequestVideo() no video");
		return false;
	}
}
