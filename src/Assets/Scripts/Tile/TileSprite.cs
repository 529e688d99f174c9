/*
 * One board cell: its element, the key element of a node on it, links to its four neighbours and
 * to the next tile of its path, and the path sprite drawn on it. Setting element redraws the
 * sprite recursively. The shape is chosen from the neighbours that share the element and are
 * linked to this tile through next in either direction. fitPathCollision then sizes and shifts the
 * collider to that shape through offset, which always undoes the previous shift before applying a
 * new one.
 */
using UnityEngine;

public class TileSprite : MonoBehaviour
{
    #region VARIABLES
    public int id;
    /// <summary>
    /// VOID means the tile is empty; a keyElement other than VOID makes it a key node.
    /// </summary>
    private ELEMENT _element;
    public ELEMENT keyElement;
    public TileSprite left;
    public TileSprite right;
    public TileSprite top;
    public TileSprite bottom;
    /// <summary>
    /// Following tile in the path chain; the adjacency tests accept a link in either direction.
    /// </summary>
    public TileSprite next;
    public PathSprite pathSprite;
    private tk2dSprite sprite;
    private Vector3 _offset;
    /// <summary>
    /// Share of the full tile size kept by the collision on the narrow side of a path.
    /// </summary>
    public static float SNAP_COLLISION_SCALE = 0.4f;
    #endregion

    #region INITIALISE

	// Use this for initialization
	void Awake()
    {
        sprite = gameObject.GetComponent<tk2dSprite>();
        // Starts transparent and hidden, and so does the mesh renderer.
        sprite.color = new Color(0f, 0f, 0f, 0f);
        sprite.enabled = false;

        MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
        mr.enabled = false;
        offset = Vector3.zero;
        _element = keyElement = ELEMENT.VOID;
    }

    public void Reset()
    {
        // Unlike SoftReset, also drops the neighbour links and the key element; ClearTiles calls
        // this before returning the tile to the pool.
        left = right = top = bottom = next = null;
        _element = keyElement = ELEMENT.VOID;
        ClearPathSprite(true);
    }

    public void SoftReset()
    {
        next = null;
        _element = ELEMENT.VOID;
        ClearPathSprite(true);
    }
	#endregion

	#region GETTERS

	public bool isKeyNode
	{
	  get { return keyElement != ELEMENT.VOID; }
	}

	public bool isEmpty
	{
        get { return _element == ELEMENT.VOID; }
	}

    public Color color
    {
        get { return sprite.color; }
        set { sprite.color = value; }
    }

    /// <summary>
    /// The setter subtracts the old offset before adding the new one, so offsets never add up.
    /// Example: base (0,0), offset (1,0) then (0,2) gives position (0,2).
    /// </summary>
    public Vector3 offset
    {
        get { return _offset; }
        set 
        {
            position -= _offset;
            _offset = value;
            position += _offset;
        }
    }

    public void ClearPathSprite(bool forceDespawn)
    {
        if( pathSprite != null )
        {
            pathSprite.Despawn(forceDespawn);
            pathSprite = null;

            // Scale and offset go back to a full tile once no path sprite remains.
            transform.localScale = Vector3.one;
            offset = Vector3.zero;
            
        }
    }

    public void ValidatePathSprite()
    {
        ValidateSprite(true);
    }

    /// <summary>
    /// Empty tiles drop their sprite and, when recursive, redraw one linked neighbour found in N,
    /// E, W, S order. Key nodes get the END_ type paired in code with their linked neighbour, or
    /// NODE if none. Other tiles with two links get a corner or line. With a single link they get
    /// an end and, when recursive, redraw that neighbour so it shows the new link.
    /// </summary>
    public void ValidateSprite(bool bRecursive = false)
    {
        if (isEmpty)
        {
            ClearPathSprite(false);
            if (bRecursive)
            {
                if (HasAdjacentNorth())
                    top.ValidatePathSprite();
                else if (HasAdjacentEast())
                    right.ValidatePathSprite();
                else if (HasAdjacentWest())
                    left.ValidatePathSprite();
                else if (HasAdjacentSouth())
                    bottom.ValidatePathSprite();
            }
        }
        else if (isKeyNode)
        {
            if (HasAdjacentNorth())
                SpawnPath(PATH_TYPE.END_S);
            else if (HasAdjacentEast())
                SpawnPath(PATH_TYPE.END_W);
            else if (HasAdjacentWest())
                SpawnPath(PATH_TYPE.END_E);
            else if (HasAdjacentSouth())
                SpawnPath(PATH_TYPE.END_N);
            else
                SpawnPath(PATH_TYPE.NODE);
        }
        else
        {
            if (HasAdjacentNorth())
            {
                if (HasAdjacentEast())
                    SpawnPath(PATH_TYPE.CORNER_NE);
                else if (HasAdjacentWest())
                    SpawnPath(PATH_TYPE.CORNER_NW);
                else if (HasAdjacentSouth())
                    SpawnPath(PATH_TYPE.LINE_V);
                else
                {
                    SpawnPath(PATH_TYPE.END_S);
                    if (bRecursive)
                        top.ValidatePathSprite();
                }
            }
            else if (HasAdjacentEast())
            {
                if (HasAdjacentNorth())
                    SpawnPath(PATH_TYPE.CORNER_NE);
                else if (HasAdjacentWest())
                    SpawnPath(PATH_TYPE.LINE_H);
                else if (HasAdjacentSouth())
                    SpawnPath(PATH_TYPE.CORNER_SE);
                else
                {
                    SpawnPath(PATH_TYPE.END_W);
                    if (bRecursive)
                        right.ValidatePathSprite();
                }
            }
            else if (HasAdjacentWest())
            {
                if (HasAdjacentNorth())
                    SpawnPath(PATH_TYPE.CORNER_NW);
                else if (HasAdjacentEast())
                    SpawnPath(PATH_TYPE.LINE_H);
                else if (HasAdjacentSouth())
                    SpawnPath(PATH_TYPE.CORNER_SW);
                else
                {
                    SpawnPath(PATH_TYPE.END_E);
                    if (bRecursive)
                        left.ValidatePathSprite();
                }
            }
            else if (HasAdjacentSouth())
            {
                if (HasAdjacentNorth())
                    SpawnPath(PATH_TYPE.LINE_V);
                else if (HasAdjacentEast())
                    SpawnPath(PATH_TYPE.CORNER_SE);
                else if (HasAdjacentWest())
                    SpawnPath(PATH_TYPE.CORNER_SW);
                else
                {
                    SpawnPath(PATH_TYPE.END_N);
                    if (bRecursive)
                        bottom.ValidatePathSprite();
                }
            }
        }
    }

    private bool HasAdjacentNorth()
    {
        // The neighbour counts only if it has the same element and is linked to this tile by next
        // either way, so same-element tiles elsewhere in the chain are not joined.
        return (top != null && top._element == _element && (top.next == this || next == top));
    }

    private bool HasAdjacentEast()
    {
        return (right != null && right._element == _element && (right.next == this || next == right));
    }

    private bool HasAdjacentWest()
    {
        return (left != null && left._element == _element && (left.next == this || next == left));
    }

    private bool HasAdjacentSouth()
    {
        return (bottom != null && bottom._element == _element && (bottom.next == this || next == bottom));
    }

    private void SpawnPath(PATH_TYPE pathType)
    {
        // Asking for the type already shown logs an error and keeps the sprite. Otherwise the old
        // sprite is despawned, forced only when it has this element and the hint is accelerating.
        // The new one is placed at the base position, with offset removed.
        if (pathSprite != null)
        {
            if (pathType == pathSprite.pathType)
            {
                Utils.LogError("tile:" + id + " skip spawning path:" + pathSprite.pathType);
                return;
            }
            ClearPathSprite(pathSprite.element == _element && Main.inst.isHintAccellerating);
        }

        pathSprite = PathManager.inst.SpawnPath(_element, pathType, sprite.transform.position.x - _offset.x, sprite.transform.position.y - _offset.y);
    }

    /// <summary>
    /// Drops the pathSprite reference without despawning it; GenerateTiles calls this right after
    /// ClearTiles has cleared the sprites.
    /// </summary>
    public void SetupSprite()
    {
        _element = ELEMENT.VOID;
        pathSprite = null;
        this.renderer.enabled = false;
    }

    public void Clear()
    {
        // Set through the property so the sprite is redrawn while next is still linked.
        element = ELEMENT.VOID;
        next = null;
        this.renderer.enabled = false;
    }

    public ELEMENT element 
    {
        get{ return _element; }
        // Every assignment redraws this tile and, recursively, its linked neighbours.
        set{ _element = value; ValidatePathSprite(); }
    }

	public bool isAdjacentTo(TileSprite tile)
	{
		// In tutorial 1 only the left and right neighbours count as adjacent.
		if (Main.inst.IsGameState(Main.GS_TUTORIAL) && Main.inst.userInfo.tutorialId == 1)
            return (tile == left || tile == right);
        return ( tile == left || tile == right || tile == top || tile == bottom);
	}

    public Vector3 position
    {
        get { return sprite.transform.position; }
        set { sprite.transform.position = value; }
    }
    #endregion

    #region ANIMATIONS

    /// <summary>
    /// Without a path, key nodes shrink to the snap scale and other tiles go back to full size.
    /// With SNAP 0.4, complement is 0.3: corners scale to 0.7 and shift 0.3 * halfTileSize toward
    /// both linked sides. Ends scale to 0.7 along the link and 0.4 across it, shifted toward the
    /// link. Lines are 0.4 across and leave offset unchanged.
    /// </summary>
    public void fitPathCollision()
    {   
        if (pathSprite == null)
        {
            if (isKeyNode)
                reduceCollision();
            else
                resetCollision();
            return;
        }

        float complement = (1f - SNAP_COLLISION_SCALE) * 0.5f;
        float complementPositive = complement * TileManager.inst.halfTileSize;
        switch (pathSprite.pathType)
        {
            case PATH_TYPE.CORNER_NE:
                transform.localScale = new Vector3(SNAP_COLLISION_SCALE + complement, SNAP_COLLISION_SCALE + complement, 1);
                offset = new Vector3(complementPositive, complementPositive, 0);
                break;
            case PATH_TYPE.CORNER_NW:
                transform.localScale = new Vector3(SNAP_COLLISION_SCALE + complement, SNAP_COLLISION_SCALE + complement, 1);
                offset = new Vector3(-complementPositive, complementPositive, 0);
                break;
            case PATH_TYPE.CORNER_SE:
                transform.localScale = new Vector3(SNAP_COLLISION_SCALE + complement, SNAP_COLLISION_SCALE + complement, 1);
                offset = new Vector3(complementPositive, -complementPositive, 0);
                break;
            case PATH_TYPE.CORNER_SW:
                transform.localScale = new Vector3(SNAP_COLLISION_SCALE + complement, SNAP_COLLISION_SCALE + complement, 1);
                offset = new Vector3(-complementPositive, -complementPositive, 0);
                break;
            case PATH_TYPE.LINE_H:
                transform.localScale = new Vector3(1, SNAP_COLLISION_SCALE, 1);
                break;
            case PATH_TYPE.LINE_V:
                transform.localScale = new Vector3(SNAP_COLLISION_SCALE, 1, 1);
                break;
            case PATH_TYPE.END_E:
                transform.localScale = new Vector3(SNAP_COLLISION_SCALE + complement, SNAP_COLLISION_SCALE, 1);
                offset = new Vector3(-complementPositive, 0, 0);
                break;
            case PATH_TYPE.END_W:
                transform.localScale = new Vector3(SNAP_COLLISION_SCALE + complement, SNAP_COLLISION_SCALE, 1);
                offset = new Vector3(complementPositive, 0, 0);
                break;
            case PATH_TYPE.END_N:
                transform.localScale = new Vector3(SNAP_COLLISION_SCALE, SNAP_COLLISION_SCALE + complement, 1);
                offset = new Vector3(0, -complementPositive, 0);
                break;
            case PATH_TYPE.END_S:
                transform.localScale = new Vector3(SNAP_COLLISION_SCALE, SNAP_COLLISION_SCALE + complement, 1);
                offset = new Vector3(0, complementPositive, 0);
                break;
        }
    }

    public void reduceCollision()
    {
        // Changes the scale only; any existing offset stays.
        transform.localScale = new Vector3(SNAP_COLLISION_SCALE, SNAP_COLLISION_SCALE, 1);
    }

    public void resetCollision()
    {
        transform.localScale = Vector3.one;
        offset = Vector3.zero;
    }
    #endregion
}
