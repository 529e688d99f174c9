/*
 * An animated sprite switched between on and off clips. Setting isOn always replays the matching
 * clip, but the initial true value plays no clip.
 */
using UnityEngine;

public class Icon : AnimatedSprite {
    public Icon() {
    }

    public void On() {
        this.Play("on");
        this._isOn = true;
    }

    public void Off() {
        this.Play("off");
        this._isOn = false;
    }

    public bool isOn {
        get {
            return this._isOn;
        }
        set {
            if (value) {
                this.On();
            } else {
                this.Off();
            }
        }
    }

    private bool _isOn = true;
}
