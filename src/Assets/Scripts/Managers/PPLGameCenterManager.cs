using UnityEngine;

// Game services sign-in; this device has no account, so the player is never authenticated.
public class PPLGameCenterManager : MonoBehaviour {
	public static PPLGameCenterManager inst;
	private bool authenticated = false;

	void Awake() {
		inst = this;
	}

	public void Init() {
		Utils.LogWarning("PPLGameCenterManager:Init() authenticated:" + authenticated);
	}

	public bool IsPlayerAuthenticated() {
		return authenticated;
	}
}
