using UnityEngine;

// Interstitials, the banner and video clips. No ad network is reachable on this device: every request is logged
// and answered "no ad".
public class AdsManager {
	public static string fluryKey = "LostCubesForAndroid";
	public static bool bannerShown = false;

	public static void Init() {
		Utils.LogWarning("AdsManager:Init()");
	}

	public static void Update() {
	}

	public static bool ProcessInput(bool pressed, bool hold, bool released, Ray screenToRay) {
		return false;
	}

	public static void RequestAndDisplayInterstitial(uint where) {
		Utils.LogWarning("AdsManager:RequestAndDisplayInterstitial(" + where + ") no ad");
	}

	public static void ShowAdBanner() {
		bannerShown = true;
		Utils.LogWarning("AdsManager:ShowAdBanner() no ad");
	}

	public static void RemoveAdBanner() {
		bannerShown = false;
		Utils.LogWarning("AdsManager:RemoveAdBanner()");
	}

	public static void FetchFlurryClip() {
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
