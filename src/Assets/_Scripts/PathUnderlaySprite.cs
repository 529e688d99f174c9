/*
 * Underlay sprite whose colour follows its element through Element.colors; tileId links it to the
 * tile it sits under.
 */
using UnityEngine;

public class PathUnderlaySprite : MonoBehaviour {

    private tk2dSprite sprite;
    public int tileId;

    private ELEMENT _element;

    #region MONOBEHAVIOUR_METHODS
    private void Awake() {
        sprite = gameObject.GetComponent<tk2dSprite>();
    }
    #endregion

    #region GET_SET_METHODS
    public ELEMENT element {
        get {
            return _element;
        }
        set {
            _element = value;
            sprite.color = Element.colors[value];
        }
    }
    #endregion
}
