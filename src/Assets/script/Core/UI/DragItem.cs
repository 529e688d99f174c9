/*
 * Turns a press on a ClickItem into a drag. The pointer position at press is stored, and while the
 * press is held, the offset from it becomes diff once the offset passes 18 pixels. The editor
 * reads the mouse; other platforms read the first touch.
 */
using UnityEngine;

public class DragItem : ClickItem {
    /// <summary>
    /// Compared against the squared length, 324, so no square root is needed. An offset of (10, 15)
    /// gives 325 and starts a drag.
    /// </summary>
    static float START_DRAG_THRESHOLD_SQR = 18 * 18;

    public bool isDragging;
    Vector2 startPos = Vector2.zero, _diff = Vector2.zero;
    public Vector2 diff = Vector2.zero;

    public override void Init() {
        base.Init();
        this.isDragging = false;
    }

    protected override void OnStateDown() {
        if (Application.isEditor) {
            this.startPos.x = Input.mousePosition.x;
            this.startPos.y = Input.mousePosition.y;
        } else if (Input.touches.Length > 0) {
            this.startPos.x = Input.touches[0].position.x;
            this.startPos.y = Input.touches[0].position.y;
        }
        this.Reset();
    }

    protected override void OnStateHold() {
        Vector2 touch;

        if (Application.isEditor) {
            touch.x = Input.mousePosition.x;
            touch.y = Input.mousePosition.y;
        } else {
            if (Input.touches.Length > 0) {
                touch.x = Input.touches[0].position.x;
                touch.y = Input.touches[0].position.y;
            } else {
                touch = startPos; // HACK to make diff 0
            }
        }

        this._diff = touch - this.startPos;
        if (!this.isDragging && this._diff.sqrMagnitude > START_DRAG_THRESHOLD_SQR) {
            this.isDragging = true;
        }
        if (this.isDragging) {
            this.diff = this._diff;
        }
    }

    protected override void OnStateUp() {
        this.isDragging = false;
    }

    public void ResetDragDiff() {
        // OnStateDown moves startPos to the current pointer but also clears isDragging, so the
        // flag is restored afterwards.
        var wasDragging = this.isDragging;
        this.OnStateDown();
        this.isDragging = wasDragging;
    }

    /// <summary>
    /// Replaces the base Reset, so only FullReset also restores the click state.
    /// </summary>
    public override void Reset() {
        this._diff = this.diff = Vector2.zero;
        this.isDragging = false;
    }

    public void FullReset() {
        this.Reset();
        base.Reset();
    }
}
