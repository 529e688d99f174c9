/*
 * Holds a static instance of a tk2d sprite that other code places in camera-relative coordinates
 * and fades between preset alpha levels. Colour and alpha changes store a start colour, a target
 * colour and a rate; Update then interpolates until the target is reached. CubeAnim reads its
 * world position to decide which way active cubes face.
 */
using UnityEngine;

public class DrawIndicator : MonoBehaviour {
	public static DrawIndicator inst;

	public tk2dSprite sprite;

	private Color startColor, targetColor;
	private float colorTime, t;

	public static float ALPHA_COMPLETE = 0.75f;
	public static float ALPHA_ACTIVE = 0.4f;
	public static float ALPHA_INVALID = 0.125f;

	void Start() {
		inst = this;
		DontDestroyOnLoad(gameObject);
		sprite = gameObject.GetComponent<tk2dSprite>();
		sprite.color = new Color(0, 0, 0, 0);
	}

	void Update() {
		if (colorTime > 0) {
			// colorTime is a rate of 1 / duration, e.g. a 0.125 s fade gives 8, so t reaches 1
			// after 0.125 s.
			t += Time.deltaTime * colorTime;
			if (t < 1) {
				sprite.color = Color.Lerp(startColor, targetColor, t);
			}
			else {
				sprite.color = targetColor;
				colorTime = 0;
				t = 1;
			}
		}
		inst = this;
	}

    /* Set the position based on x and y */
    public void SetPosition(Vector2 pos) {
        // Position updates are ignored while the indicator is hidden or fading out to zero alpha.
        if (targetColor.a == 0) {
            return;
        }
        sprite.transform.position = new Vector3(pos.x + Main.inst.camera.transform.position.x, 
                                                pos.y + Main.inst.camera.transform.position.y, transform.position.z);
    }

	public Vector2 position {
		get {
			return new Vector2(sprite.transform.position.x - Main.inst.camera.transform.position.x, 
                               sprite.transform.position.y - Main.inst.camera.transform.position.y);
		}
	}

    public float Scale {
        get {
            return transform.localScale.x;
        }
        set {
            transform.localScale = new Vector3(value, value, 1);
        }
    }

    /* Set the color with a duration */
	public void SetColor(Color color, float time = 0.125f) {
		startColor = sprite.color;
		targetColor = color;
		// The colour's own alpha is replaced, so SetColor always fades toward the active alpha.
		targetColor.a = DrawIndicator.ALPHA_ACTIVE;
		colorTime = 1f / time;
		t = 0;
	}

    /* Set the alpha with a duration */
	public void SetAlpha(float a, float time = 0.1f) {
		startColor = targetColor = sprite.color;
		targetColor.a = a;
		colorTime = 1f / time;
		t = 0;
	}

	public float alpha {
		get {
			return sprite.color.a;
		}
	}

	public bool isVisible {
		get {
			return targetColor.a > 0 && sprite != null && sprite.color.a > 0;
		}
	}

    /* Gradually fade the indicator out */
	public void Hide(float time = 0.1f) {
		// The check stops a repeated call from restarting a fade that already targets this alpha;
		// the same applies to the three setters below.
		if (targetColor.a != 0) {
			SetAlpha(0, time);
		}
	}

	public void SetActive(float time = 0.1f) {
		if (targetColor.a != ALPHA_ACTIVE) {
			SetAlpha(ALPHA_ACTIVE, time);
		}
	}

	public void SetComplete(float time = 0.1f) {
		if (targetColor.a != ALPHA_COMPLETE) {
			SetAlpha(ALPHA_COMPLETE, time);
		}
	}
	
	public void SetInvalid(float time = 0.1f) {
		if (targetColor.a != ALPHA_INVALID) {
			SetAlpha(ALPHA_INVALID, time);
		}
	}
}
