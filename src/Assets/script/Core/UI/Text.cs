/*
 * Wraps a tk2dTextMesh, exposing its text and color and fading its alpha over time in Update. It
 * can destroy itself when the fade ends. Every write through the text or color property calls
 * Commit, so the mesh is rebuilt.
 */
using UnityEngine;

public class Text : MonoBehaviour {
    public Text() {
    }

    private void Start() {
        this.Init();
    }

    private void OnSpawned() {
        this.Init();
    }

    /// <summary>
    /// Guarded because Start and OnSpawned both call it. Without a tk2dTextMesh it logs a warning
    /// and stays uninitialized.
    /// </summary>
    public virtual void Init() {
        if (this.initialized)
            return ;
        this.mesh = this.GetComponent<tk2dTextMesh>();
        if (this.mesh == null) {
            Utils.LogWarning("Invalid Text gameObject..." + this.gameObject.name);
            return ;
        }
        this.targetAlpha = this.startAlpha = this.mesh.color.a;
        this.initialized = true;
    }

    public string text {
        get {
            return this.mesh.text;
        }
        set {
            this.mesh.text = value;
            this.mesh.Commit();
        }
    }

    public Color color {
        get {
            return this.mesh.color;
        }
        set {
            this.mesh.color = value;
            this.mesh.Commit();
        }
    }

    public bool isVisible {
        get {
            // Reflects the fade target, so it is false from the moment FadeOut begins.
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
        this.startAlpha = this.mesh.color.a;
        this.targetAlpha = alpha;
        // A duration of 0 makes timeScale infinite, so the next Update jumps straight to the
        // target alpha.
        this.timeScale = 1.0f / duration;
    }

    public virtual void Update() {
        if (t < 1.0f) {
            t += Time.deltaTime * timeScale;

            var oldColor = this.mesh.color;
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
            // Goes through the color property rather than the mesh directly, so each fade frame
            // commits the mesh.
            this.color = oldColor;
        }
    }

    public void DoubleTime() {
        // Halves the remaining fade time by doubling the rate; for example, 0.4 seconds left
        // becomes 0.2.
        timeScale *= 2.0f;
    }

    protected tk2dTextMesh mesh;
    protected bool initialized;

    private float startAlpha;
    private float targetAlpha;
    private float timeScale;
    private bool destroyWhenReady;
    private float t = 1;
}
