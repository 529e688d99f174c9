/*
 * Tracks the press state of an animated sprite with a collider, using per-frame input flags and a
 * pointer ray. It calls overridable hooks when the item goes down, is held, goes up or is clicked,
 * and subclasses draw these states. ProcessInput returns true only on the frame a release
 * completes a click.
 */
using UnityEngine;

public class ClickItem : AnimatedSprite {
    public ClickItem() {
    }

    public override void Init() {
        if (this.initialized)
            return ;
        // Reset is virtual, so a subclass's version runs here instead of this one.
        base.Init();
        this.Reset();
    }

    public virtual void Reset() {
        this.state = CLICK_STATE.UP;
        this.OnStateUp();

        this.holdTouch = false;
        this._isIntersectRay = false;
    }

    public virtual bool disabled {
        get {
            return this.state == CLICK_STATE.DISABLED;
        }
        set {
            this.state = (!value) 
                ? CLICK_STATE.UP 
                : CLICK_STATE.DISABLED;
        }
    }

    protected virtual void OnStateUp() {}

    protected virtual void OnStateDown() {}

    protected virtual void OnClicked() {}

    protected virtual void OnStateHold() {}

    public bool IntersectRay(Ray ray) {
        return collider.bounds.IntersectRay(ray);
    }

    public virtual bool ProcessInput(bool pressed, bool hold, bool released, Ray ray) {
        // The hit result is stored in _isIntersectRay as a side effect of this test.
        if (this._isIntersectRay = this.collider.bounds.IntersectRay(ray)) {
            if (this.state == CLICK_STATE.DOWN) {
                if (released) {
                    this.holdTouch = false;
                    this.state = CLICK_STATE.UP;
                    this.OnClicked();
                    this.OnStateUp();
                    return true;
                } else {
                    this.OnStateHold();
                }
            } else if (pressed || this.holdTouch) {
                this.state = CLICK_STATE.DOWN;
                this.OnStateDown();
            }
        } else if (this.state == CLICK_STATE.DOWN) {
            this.holdTouch = true;
            this.state = CLICK_STATE.UP;
            this.OnStateUp();
        } else if (released) {
            this.holdTouch = false;
        }
        return false;
    }

    public bool isClickHold {
        get {
            return this.state == CLICK_STATE.DOWN;
        }
    }

    public bool isIntersectRay {
        get {
            return _isIntersectRay;
        }
    }

    protected CLICK_STATE state;
    public bool holdTouch;
    protected bool _isIntersectRay;
}
