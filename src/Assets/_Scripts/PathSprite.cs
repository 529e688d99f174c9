/*
 * Fades a pooled path segment's alpha and returns it to its pool when a fade to zero ends. Setup
 * sets the pool, element, tint and clip. Update interpolates alpha at a rate of 1 / duration and
 * writes it to the sprite. An element of VOID marks a sprite that is not in use.
 */
using UnityEngine;

public class PathSprite : MonoBehaviour {

    private tk2dAnimatedSprite spriteAnim;
    private float currentAlpha, startAlpha, targetAlpha;
    private float alphaTime, t;
    private Color baseColor;
    private bool updateSpriteColor;
    private SpawnPool pool;
    private PATH_TYPE type;
    public ELEMENT element;

    #region MONOBEHAVIOUR_METHODS
    private void Awake() {
        spriteAnim = gameObject.GetComponent<tk2dAnimatedSprite>();
        alphaTime = 0;
        currentAlpha = 0;
        element = ELEMENT.VOID;
    }
    private void Update() {
        if (alphaTime > 0) {
            t += Time.deltaTime * alphaTime;
            if (t < 1) {
                baseColor.a = currentAlpha = Mathf.Lerp(startAlpha, targetAlpha, t);
            }
            else {
                baseColor.a = currentAlpha = targetAlpha;
                alphaTime = 0;
                t = 1;
            }
            if (updateSpriteColor) {
                spriteAnim.color = baseColor;
            }
            else {
                Color c = Color.white;
                c.a = baseColor.a;
                spriteAnim.color = c;
            }
            // A finished fade to zero returns the sprite to the pool and clears its element.
            if (alphaTime == 0 && baseColor.a == 0) {
                baseColor = Color.black;
                pool.Despawn(gameObject.transform);
                element = ELEMENT.VOID;
            }
        }
    }
    #endregion

    #region PUBLIC_METHODS
    /// <summary>
    /// The default time gives a rate of 10000, so the fade ends on the next frame. With updateColor
    /// the colour is half element colour and half white, and alpha eases from 1 to 0.75. Without
    /// it, the sprite shows white at the faded alpha.
    /// </summary>
    public void Setup(SpawnPool p, ELEMENT e, PATH_TYPE t, bool updateColor, ELEMENT colorElement, float time = 0.0001f) {
        pool = p;
        type = t;
        element = e;
        Color element_color = Element.colors[colorElement];
        element_color.a = currentAlpha = 1;
        baseColor = element_color;
        startAlpha = currentAlpha;
        targetAlpha = 1;
        alphaTime = 1f / time;
        this.t = 0;

        if( updateColor ) {
            baseColor = element_color * 0.5f + Color.white * 0.5f;
            baseColor.a = targetAlpha = 0.75f;
            spriteAnim.color = baseColor;
        }
        updateSpriteColor = updateColor;
        // The path type's integer value selects the clip to play.
        spriteAnim.Play((int)type);
    }
    #endregion

    #region GET_SET_PUBLIC_METHOD
    public PATH_TYPE pathType {
        get {
            return type;
        }
    }
    
    /// <summary>
    /// A forced despawn returns the sprite at once. Otherwise it fades out at rate 10, about 0.1 s,
    /// and Update returns it to the pool.
    /// </summary>
    public void Despawn(bool forceDespawn) {
        if (forceDespawn) {
            baseColor = Color.black;
            pool.Despawn(gameObject.transform);
            element = ELEMENT.VOID;
        }
        else {
            startAlpha = currentAlpha;
            targetAlpha = 0;
            alphaTime = 10;
            this.t = 0;
        }
    }
    #endregion
}
