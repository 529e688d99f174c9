/*
 * Plays a pooled effect animation once and returns the object to its pool at the clip's animation
 * event. The pool field must be set before that event fires.
 */
using UnityEngine;

public class CubeFxSprite : MonoBehaviour {
    private tk2dAnimatedSprite sprite;
    public SpawnPool pool;

    private void OnSpawned() {
        sprite = gameObject.GetComponent<tk2dAnimatedSprite>();
        sprite.animationEventDelegate = AnimationEventDelegate;
        sprite.Play();
    }

    private void AnimationEventDelegate(tk2dAnimatedSprite sprite, tk2dSpriteAnimationClip clip, tk2dSpriteAnimationFrame frame, int frameNum) {
        pool.Despawn(transform);
    }
    public Color color {
        set {
            sprite.color = value;
        }
    }
}
