/*
 * Fades a tk2dSprite's alpha toward a target over a duration, advancing a 0-to-1 parameter each
 * Update. It can destroy the GameObject when the fade ends. Init must find a tk2dSprite before any
 * fade or color call.
 */
using UnityEngine;

public class Sprite : MonoBehaviour {
    public Sprite() {
    }

    private void Start() {
        this.Init();
    }

    private void OnSpawned() {
        this.Init();
    }

    /// <summary>
    /// Runs from both Start and OnSpawned, and the flag keeps a reuse from resetting the stored
    /// alphas. A missing tk2dSprite logs a warning and leaves the sprite uninitialized, so a later
    /// call tries again.
    /// </summary>
    public virtual void Init() {
        if (this.initialized)
            return ;
        this.sprite = this.GetComponent<tk2dSprite>();
        if (this.sprite == null) {
            Utils.LogWarning("Invalid Sprite gameObject..." + this.gameObject.name);
            return ;
        }
        this.targetAlpha = this.startAlpha = this.sprite.color.a;
        this.initialized = true;
    }

    public Color color {
        get {
            return this.sprite.color;
        }
        set {
            this.sprite.color = value;
        }
    }

    public bool isVisible {
        get {
            return targetAlpha > 0;
        }
    }

    public virtual void FadeIn(float duration = 1.0f) {
        this.Fade(1.0f, duration);
    }

    public virtual void FadeOut(float duration = 1.0f) {
        this.Fade(0.0f, duration);
    }

    public virtual void FadeOutAndDestroy(float duration = 1.0f) {
        this.Fade(0.0f, duration);
        this.destroyWhenReady = true;
    }

    public virtual void Fade(float alpha, float duration = 1.0f) {
        this.t = 0.0f;
        this.startAlpha = this.sprite.color.a;
        this.targetAlpha = alpha;
        this.timeScale = 1.0f / duration;
    }

    public virtual void Update() {
        if (t < 1.0f) {
            // t grows by deltaTime times 1/duration. With a duration of 2, alpha is a quarter of
            // the way after 0.5 seconds.
            t += Time.deltaTime * timeScale;

            var oldColor = this.sprite.color;
            if (t >= 1.0f) {

                this.t = 1.0f;
                oldColor.a = this.targetAlpha;

                // fade out complete, kill me
                if (this.destroyWhenReady) {
                    Destroy(this.gameObject);
                    return ;
                }

            } else {
                oldColor.a = Mathf.Lerp(startAlpha, targetAlpha, t);
            }
            this.sprite.color = oldColor;
        }
    }

    public void DoubleTime() {
        // Halves the remaining fade time: a 1-second fade doubled at t = 0.5 finishes 0.25 seconds
        // later.
        timeScale *= 2.0f;
    }

    protected tk2dSprite sprite;
    protected bool initialized;

    private float startAlpha;
    private float targetAlpha;
    private float timeScale;
    /// <summary>
    /// Public, so it can be set without FadeOutAndDestroy; any fade that then completes destroys
    /// the object.
    /// </summary>
    public bool destroyWhenReady;
    private float t = 1;
}
