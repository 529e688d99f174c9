using UnityEngine;

public class NotificationManager : MonoBehaviour {
	public static NotificationManager inst;

	void Awake() {
		inst = this;
	}

	public static void Init(string appName) {
		Utils.LogWarning("NotificationManager:Init(" + appName + ")");
	}
}
