/*
 * A ClickItem that shows its state through clips named up, down and disable.
 */
using UnityEngine;

public class Button : ClickItem {
    public Button() {
    }

    public override bool disabled {
        get {
            return this.state == CLICK_STATE.DISABLED;
        }
        set {
            // Clearing disabled always sets the button to up, whatever state it held before.
            this.state = (!value) 
                ? CLICK_STATE.UP 
                : CLICK_STATE.DISABLED;

            this.Play(value 
                ? "disable" 
                : "up");
        }
    }

    public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray) {
        // A disabled button ignores input before hit testing, so isIntersectRay keeps its previous
        // value.
        if (this.disabled)
            return false;
        return base.ProcessInput(pressed, hold, released, ray);
    }

    protected override void OnStateUp() {
        this.Play("up");
    }

    protected override void OnStateDown() {
        this.Play("down");
    }
}
