/*
 * A Button that also holds an on/off switch state, flipped on each click. Its clip names combine
 * both states, such as "on up" or "off down".
 */
using UnityEngine;

public class Switch : Button {
    public Switch() {
    }

    public override void Init() {
        if (this.initialized)
            return ;
        base.Init();
        // Set after base.Init, whose Reset has already played an up clip. So the on state is
        // stored here without playing its clip.
        this.switchState = SWITCH_STATE.ON;
    }

    public override bool disabled {
        get {
            return this.state == CLICK_STATE.DISABLED;
        }
        set {
            this.state = (!value) 
                ? CLICK_STATE.UP 
                : CLICK_STATE.DISABLED;

            this.Play(value 
                ? "disable" 
                : (this.switchState == SWITCH_STATE.ON) 
                    ? "on up" 
                    : "off up");
            Utils.LogError(this.switchState + " " + this.state);
        }
    }

    protected override void OnStateUp() {
        this.Play((this.switchState == SWITCH_STATE.ON) 
            ? "on up" 
            : "off up");
    }

    protected override void OnStateDown() {
        this.Play((this.switchState == SWITCH_STATE.ON) 
            ? "on down" 
            : "off down");
    }

    /// <summary>
    /// ClickItem calls OnClicked before OnStateUp, so the up clip already shows the flipped state.
    /// </summary>
    protected override void OnClicked() {
        this.switchState = (this.switchState == SWITCH_STATE.ON) 
            ? SWITCH_STATE.OFF 
            : SWITCH_STATE.ON;
    }

    private void On() {
        this.switchState = SWITCH_STATE.ON;
        // While disabled, only the stored state changes, so the disable clip stays visible.
        if (!this.disabled) this.OnStateUp();
    }

    private void Off() {
        this.switchState = SWITCH_STATE.OFF;
        if (!this.disabled) this.OnStateUp();
    }

    public bool isOn {
        get {
            return this.switchState == SWITCH_STATE.ON;
        }
        set {
            if (value) {
                this.On();
            } else {
                this.Off();
            }
        }
    }

    protected SWITCH_STATE switchState;
}
