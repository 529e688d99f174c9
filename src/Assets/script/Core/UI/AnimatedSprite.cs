/*
 * Wraps a tk2dAnimatedSprite on the same GameObject, playing clips by name and running an alpha
 * fade from Update. A fade sets t to 0 and advances it by deltaTime divided by the duration until
 * t reaches 1. Alpha is interpolated from its value at fade start to the target. t starts at 1, so
 * no fade runs until one is requested.
 */
using UnityEngine;

public class AnimatedSprite : MonoBehaviour {
    public AnimatedSprite() {
    }

    private void Start() {
        this.Init();
    }

    private void OnSpawned() {
        this.Init();
    }

    /// <summary>
    /// Called from both Start and OnSpawned, so it guards against running twice. If no
    /// tk2dAnimatedSprite is found, it stays uninitialized and a later call tries again.
    /// </summary>
    public virtual void Init() {
        if (this.initialized)
            return ;
        this.sprite = this.GetComponent<tk2dAnimatedSprite>();
        if (this.sprite == null)
            return ;
        this.targetAlpha = this.startAlpha = this.sprite.color.a;
        this.initialized = true;
    }

    public bool HasClipName(string clipName) {
        return (this.sprite.GetClipIdByName(clipName) >= 0);
    }

    public virtual void Play(string clipName) {
        if (this.sprite == null)
            return ;
        var clipId = this.sprite.GetClipIdByName(clipName);
        // A clip name the animation does not contain gives a negative id and is ignored.
        if (clipId >= 0) this.sprite.Play(clipId);
    }

    public virtual void Stop() {
        if (this.sprite != null) this.sprite.Stop();
    }

    public tk2dSpriteAnimation anim {
        get {
            return this.sprite.anim;
        }
        set {
            this.sprite.anim = value;
        }
    }

    public Color color {
        get {
            return this.sprite.color;
        }
        set {
            this.sprite.color = value;
        }
    }

    public Color colorRGB {
        set {
            // Replaces only the RGB channels and keeps the sprite's current alpha.
            this.sprite.color = new Color(value.r, value.g, value.b, this.sprite.color.a);
        }
    }

    public bool isVisible {
        get {
            // Reports where the fade is heading rather than the current alpha, so it turns false
            // as soon as FadeOut starts.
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
        // A duration of 0.5 gives timeScale 2, so alpha is halfway after 0.25 seconds. A duration
        // of 0 gives an infinite timeScale, and the fade completes on the next Update.
        this.timeScale = 1.0f / duration;
    }

    public virtual void Update() {
        if (t < 1.0f) {
            t += Time.deltaTime * timeScale;

            var oldColor = this.sprite.color;
            if (t >= 1.0f) {

                this.t = 1.0f;
                oldColor.a = this.targetAlpha;

                // fade out complete, kill me
                if (this.destroyWhenReady) {
                    // Returning right after Destroy skips writing the color to a sprite whose
                    // GameObject is being removed.
                    Destroy(gameObject);
                    return ;
                }

            } else {
                oldColor.a = Mathf.Lerp(startAlpha, targetAlpha, t);
            }
            this.sprite.color = oldColor;
        }
    }

    tk2dAnimatedSprite sprite;
    protected bool initialized;

    private float startAlpha;
    private float targetAlpha;
    private float timeScale;
    private bool destroyWhenReady;
    private float t = 1;
}
