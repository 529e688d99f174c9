// Plain stand-ins for the Prime31 Android plugins the game calls (Google billing, Etcetera native alerts, Flurry,
// Facebook, Twitter, GameCenter and Prime31.Utils). They log what was asked and answer as a device with no account:
// billing answers a frame later, finds the asked products with no purchases (unless a test adds owned ones) and
// refuses every purchase (unpaid); an alert stays open until the host presses one of its buttons.
using System;
using System.Collections.Generic;
using UnityEngine;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("LostCubes.Tests")]

namespace Prime31
{
	public static class Utils
	{
		public static void logObject(object obj) { Debug.Log(Newtonsoft.Json.JsonConvert.SerializeObject(obj)); }
	}
}

public class GooglePurchase
{
	public enum GooglePurchaseState { Purchased, Canceled, Refunded }
	public string productId { get; set; }
	public string purchaseToken { get; set; }
	public GooglePurchaseState purchaseState { get; set; }
}

public class GoogleSkuInfo
{
	public string productId { get; set; }
	public string title { get; set; }
	public string description { get; set; }
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void RaiseBillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
	/// <summary>What the inventory reports as owned: nothing, unless a test's own call adds to it.</summary>
	internal static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
	internal static void RaiseInventory(List<GoogleSkuInfo> skus) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(new List<GooglePurchase>(owned), skus); }
	internal static void RaisePurchaseFailed(string sku) { if (purchaseFailedEvent != null) purchaseFailedEvent("unpaid: " + sku); }
	internal static void RaiseConsumeFailed(string sku) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent("not owned: " + sku); }
}

public static class GoogleIAB
{
	public static void init(string publicKey)
	{
		Debug.Log("GoogleIAB.init");
		Player.Later(GoogleIABManager.RaiseBillingSupported);
	}

	public static void queryInventory(string[] skus)
	{
		Debug.Log("GoogleIAB.queryInventory " + string.Join(",", skus));
		List<GoogleSkuInfo> list = new List<GoogleSkuInfo>();
		foreach (string sku in skus) list.Add(new GoogleSkuInfo { productId = sku, title = sku, description = sku });
		Player.Later(() => GoogleIABManager.RaiseInventory(list));
	}

	public static void purchaseProduct(string sku)
	{
		Debug.Log("GoogleIAB.purchaseProduct " + sku + ": unpaid");
		Player.Later(() => GoogleIABManager.RaisePurchaseFailed(sku));
	}

	public static void consumeProduct(string sku)
	{
		Debug.Log("GoogleIAB.consumeProduct " + sku + ": nothing owned");
		Player.Later(() => GoogleIABManager.RaiseConsumeFailed(sku));
	}
}

public static class EtceteraAndroidManager
{
	public static event Action<string> alertButtonClickedEvent;
	internal static void RaiseAlertButton(string text) { if (alertButtonClickedEvent != null) alertButtonClickedEvent(text); }
}

public static class EtceteraAndroid
{
	/// <summary>The open native alert (title, message, buttons), or null; the host answers it with PressButton.</summary>
	public static string[] openAlert;

	public static void initTTS() { Debug.Log("EtceteraAndroid.initTTS"); }
	public static void showAlert(string title, string message, string positiveButton) { showAlert(title, message, positiveButton, null); }
	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		Debug.Log("EtceteraAndroid.showAlert " + title + ": " + message);
		openAlert = negativeButton == null ? new[] { title, message, positiveButton } : new[] { title, message, positiveButton, negativeButton };
	}

	public static bool PressButton(string text)
	{
		if (openAlert == null || Array.IndexOf(openAlert, text, 2) < 0) return false;
		openAlert = null;
		EtceteraAndroidManager.RaiseAlertButton(text);
		return true;
	}
}

public static class FlurryAndroid
{
	public static void onStartSession(string apiKey, bool initializeAds, bool enableTestAds) { Debug.Log("FlurryAndroid.onStartSession"); }
	public static void onEndSession() { Debug.Log("FlurryAndroid.onEndSession"); }
	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed = false) { Debug.Log("FlurryAndroid.logEvent " + eventName); }
}

public static class FacebookAndroid
{
	public static bool isSessionValid() { return false; }
}

public static class TwitterAndroid
{
	public static bool isLoggedIn() { return false; }

	public static void postStatusUpdate(string status)
	{
		Debug.Log("TwitterAndroid.postStatusUpdate refused, not logged in: " + status);
		Player.Later(TwitterAndroidManager.RaiseLoginFailed);
	}
}

public static class TwitterAndroidManager
{
	public static event Action<object> requestSucceededEvent;
	public static event Action<string> requestFailedEvent;
	public static event Action<string> loginDidFailEvent;
	internal static void RaiseLoginFailed() { if (loginDidFailEvent != null) loginDidFailEvent("not logged in"); }
}

public static class GameCenterBinding
{
	public static void showAchievements() { Debug.Log("GameCenterBinding.showAchievements: not signed in"); }
}
