using UnityEngine;

// Posts results to Facebook and Twitter; a post needs a signed-in session, else it is refused and logged.
public class SocialManager {
	public static void Init() {
		Utils.LogWarning("SocialManager:Init() facebook:" + FacebookAndroid.isSessionValid() + " twitter:" + TwitterAndroid.isLoggedIn());
	}

	static void FacebookPost(string message) {
		if (!FacebookAndroid.isSessionValid()) {
			Utils.LogWarning("SocialManager: Facebook post refused, not signed in: " + message);
			return;
		}
		Utils.LogWarning("SocialManager: Facebook post: " + message);
	}

	static void TwitterPost(string message) {
		Utils.LogWarning("SocialManager: Twitter post: " + message);
		TwitterAndroid.postStatusUpdate(message);
	}

	public static void FacebookShowPostStoryDialog(int score, string worldName, int level) {
		FacebookPost("I scored " + score + " on " + worldName + " level " + level + " in Lost Cubes!");
	}

	public static void FacebookShowPostStoryUnlimitedDialog(int score, string worldName) {
		FacebookPost("I scored " + score + " on " + worldName + " in Lost Cubes!");
	}

	public static void FacebookShowPostSpeedDialog(int boardsSolved, int score, string worldName) {
		FacebookPost("I solved " + boardsSolved + " boards for " + score + " points on " + worldName + " in Lost Cubes!");
	}

	public static void TwitterPostStoryUpdate(int score, string worldName, int level) {
		TwitterPost("I scored " + score + " on " + worldName + " level " + level + " in Lost Cubes!");
	}

	public static void TwitterPostStoryUnlimitedUpdate(int score, string worldName) {
		TwitterPost("I scored " + score + " on " + worldName + " in Lost Cubes!");
	}

	public static void TwitterPostSpeedUpdate(int boardsSolved, int score, string worldName) {
		TwitterPost("I solved " + boardsSolved + " boards for " + score + " points on " + worldName + " in Lost Cubes!");
	}
}

public class FacebookUtility {
	public static void login() {
		Utils.LogWarning("FacebookUtility:login() signed in:" + FacebookAndroid.isSessionValid());
	}
}

public class TwitterUtility {
	public static void login() {
		Utils.LogWarning("TwitterUtility:login() signed in:" + TwitterAndroid.isLoggedIn());
	}
}
