/*
 * Positions and sizes a tk2dSlicedSprite popup in design units scaled by Main.APP_SCALE. Nothing
 * here calls Init on start, so it must be called before dimensions is used.
 */
using UnityEngine;

public class PopupWindow : MonoBehaviour {
    public PopupWindow() {
    }

    public void Init() {
        this.sprite = (tk2dSlicedSprite) base.gameObject.GetComponent(typeof(tk2dSlicedSprite));
    }

    public Vector3 position {
        get {
            return base.transform.position;
        }
        set {
            // Takes y measured down from Main.BASE_HEIGHT and offsets by the camera's x and the
            // background's y. The getter returns the raw world position, so reading back does not
            // give the value that was set.
            base.transform.position = new Vector3(
                value.x * Main.APP_SCALE + Main.inst.camera.transform.position.x,
                (Main.BASE_HEIGHT - value.y) * Main.APP_SCALE + Background.inst.transform.position.y,
                value.z * Main.APP_SCALE);
        }
    }

    public Vector2 dimensions {
        get {
            return this.sprite.dimensions;
        }
        set {
            this.sprite.dimensions = value * Main.APP_SCALE;
        }
    }

    public bool IntersectRay(Ray ray) {
        return collider.bounds.IntersectRay(ray);
    }

    tk2dSlicedSprite sprite;
}
