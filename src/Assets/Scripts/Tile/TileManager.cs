/*
 * Builds a grid of pooled tile objects, fits the board, camera and background around it, and links
 * each tile to its four neighbours. GenerateBoard spawns the background, then a coroutine waits
 * for BoardManager.inst.isReady before GenerateTiles runs. Only after that does isReady let Update
 * react to _debugTiles. Tiles are stored row by row in boardTiles, so the index is row * width +
 * col. The col/row getters use _tilesX, which is set at the end of GenerateTiles. TilePath keeps
 * one element's ordered chain of tiles, linked through TileSprite.next, and tracks its completed,
 * soft-break and hard-break states.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public class TileManager : MonoBehaviour
{

    /// <summary>
    /// Set in Awake; other classes reach the manager through this field.
    /// </summary>
    public static TileManager inst;
	
	public int gridSize;
    public static int TILES_MIN = 5;
    /// <summary>
    /// Sets the range of the random board offset: with tilesX = 5, Random.Range(0, 10) picks a
    /// shift of 0 to 9 tile widths, and at 14 the shift is always zero.
    /// </summary>
    public static int TILES_MAX = 14;

    private SpawnPool tilePool;
    public List<Transform> boardTiles = new List<Transform>();

    public int tilesX = 5;
    public int tilesY = 5;

    /// <summary>
    /// Size of the grid actually built, set at the end of GenerateTiles. The col/row getters index
    /// with these, so they must match boardTiles; tilesX/tilesY are only the requested size.
    /// </summary>
    private int _tilesX;
    private int _tilesY;

    public float halfTileSize;

    /// <summary>
    /// GenerateTiles copies _tilesX here, so it differs only when edited from outside; Update then
    /// rebuilds a square grid of this size.
    /// </summary>
    public int _debugTiles;
    public bool isReady;
    public bool isAllTilesFilled;

    #region INITIALISE
	
	void Awake()
	{
        inst = this;
        DontDestroyOnLoad(this.gameObject);
		isReady = false;
	}
	
	// Use this for initialization
	void Start()
	{
		// The pool is looked up here, so GenerateBoard and ClearTiles need Start to have run
		// first.
		tilePool = PoolManager.Pools["TilePool"];
	}

    public void GenerateBoard(string boardId, bool keepTransition = false)
    {
        Background.inst.Spawn(boardId, keepTransition);

        StartCoroutine(WaitForBoardReady());
    }

    IEnumerator WaitForBoardReady()
    {
        // Polls once per frame until the board reports ready; the tiles are only generated after
        // that.
        while (!BoardManager.inst.isReady)
            yield return 0;

        GenerateTiles(tilesX, tilesY);

        isReady = true;
        isAllTilesFilled = false;
        GUIManager.inst.OnTilesFillStateChanged();
    }

    void Update()
    {
        if (!isReady) return;

        // Sets both requested sizes, so a debug rebuild always gives a square grid.
        if (_debugTiles != _tilesX)
        {
            tilesX = tilesY = _debugTiles;
            Reset();
        }
    }

    public void Reset()
    {
        GenerateTiles(tilesX, tilesY);
        isAllTilesFilled = false;
        GUIManager.inst.OnTilesFillStateChanged();
    }

    /// <summary>
    /// Keeps the tiles and their neighbour links but clears each tile's element, next link and path
    /// sprite. It then asks Main to set the board up again with false.
    /// </summary>
    public void SoftReset()
    {
        foreach (Transform t in boardTiles)
            GetTileSprite(t).SoftReset();
            
        Main.inst.SetupBoard(false);
        isAllTilesFilled = false;
        GUIManager.inst.OnTilesFillStateChanged();
    }

    /// <summary>
    /// True only if no tile is empty, and an empty boardTiles also counts as filled. The GUI is
    /// notified on both outcomes.
    /// </summary>
    public void VerifyTilesFilled()
    {
        isAllTilesFilled = true;
        foreach (Transform t in boardTiles)
        {
            if (GetTileSprite(t).isEmpty)
            {
                isAllTilesFilled = false;
                GUIManager.inst.OnTilesFillStateChanged();
                return;
            }
        }
        GUIManager.inst.OnTilesFillStateChanged();
    }

    public void ClearTiles(bool destroyPool)
    {
        // Always takes index 0 and removes it, so the loop ends when the list is empty. Each tile
        // is reset (links, key element, path sprite) before it goes back to the pool, so a reused
        // tile starts blank.
        while (boardTiles.Count > 0)
        {
            GetTileSprite(0).Reset();
            tilePool.Despawn(boardTiles[0]);
            boardTiles.RemoveAt(0);
        }

        CubeManager.inst.DespawnAllCubes(destroyPool);
        if (destroyPool)
        {
            PathManager.inst.DestroyPool();
            PathUnderlayManager.inst.DestroyPool();
        }
    }

    /// <summary>
    /// Tiles without a path sprite are shown and play their "PlayFx" transition node; tiles that
    /// carry a path are hidden.
    /// </summary>
    public void OnStoryGameFinished()
    {
        TileSprite t;
        foreach (Transform tile in boardTiles)
        {
            t = GetTileSprite(tile);
            if (t.pathSprite == null)
            {
                t.renderer.enabled = true;
                t.gameObject.GetComponent<Transition>().ActivateNode("PlayFx");
            }
            else
                t.renderer.enabled = false;
        }
    }

    /// <summary>
    /// True while any empty (VOID) tile still has its "Active" transition node running.
    /// </summary>
    public bool isPlayingTileFx
    {
        get
        {
            TileSprite t;
            Transition transition;
            foreach (Transform tile in boardTiles)
            {
                t = GetTileSprite(tile);
                if (t.element == ELEMENT.VOID)
                {
                    transition = t.gameObject.GetComponent<Transition>();
                    if (transition.IsNodeActive("Active"))
                        return true;
                }
            }
            return false;
        }
    }

    #endregion

    #region GENERATION

    private void GenerateTiles(int tilesX, int tilesY)
    {
        // Scales, board and background transforms and the camera are reset first, so the layout
        // maths below starts from identity.
        ClearTiles(false);
        transform.root.localScale = Vector3.one;
        Background.inst.ResetTransform();
        BoardManager.inst.ResetTransform();
        Main.inst.camera.transform.position = new Vector3(0, 0, Main.inst.camera.transform.position.z);

        Vector3 position = transform.parent.position;
        Quaternion rotation = transform.rotation;

        BoxCollider tempCollider = null;

        //set gui to its correct position on board
        GUIManager.inst.Spawn();

        //generate our grid
        position.y = gridSize;
        // Rows go upward in y and columns rightward in x, each step being the collider size plus
        // gridSize. Example: gridSize 2, collider width 10, 5 columns: cells start at x = 2, 14,
        // 26, 38, 50, and x ends at 62.
        for (int j = 0; j < tilesY; ++j)
        {
            position.x = gridSize;
            for (int i = 0; i < tilesX; ++i)
            {
                Transform newTile = tilePool.Spawn(tilePool._perPrefabPoolOptions[0].prefab, position, rotation);

                boardTiles.Add(newTile);

                newTile.localScale = Vector3.one;

                // The collider size of the first spawned tile is reused for every tile.
                if (!tempCollider)
                    tempCollider = newTile.gameObject.GetComponent<BoxCollider>();
                // The spawn position is the cell's lower-left corner; the tile is moved by half
                // its collider size within the cell.
                newTile.position = position + tempCollider.size * 0.5f;
                position.x += tempCollider.size.x + gridSize;
            }
            position.y += (tempCollider.size.y + gridSize);
        }

        //reset the board to fit our grid
        float boardSize = position.x;
        float appScale = Main.APP_SCALE;
        float targetPPI = 0.787402f * Device.screenPPI;
        // The indicator scale follows the screen's PPI.
        DrawIndicator.inst.Scale = targetPPI / 256f;

        float topPosition = Screen.height - (Background.inst.topPane.transform.position.y * appScale);
        Background.inst.transform.position = new Vector3(0, topPosition, Background.inst.transform.position.z);

        // Factor that maps the grid width onto Main.BASE_WIDTH; for example, a width of 640 and
        // boardSize 62 give r of about 10.3.
        float r = Main.BASE_WIDTH / boardSize;

        // Shifts the board left (negative x) and up (positive y) by whole scaled tiles. The
        // possible shift grows as the grid gets smaller than TILES_MAX.
        Vector2 randomPos = new Vector2(
            -Random.Range(0, TILES_MAX - tilesX + 1) * tempCollider.size.x * r,
             Random.Range(0, TILES_MAX - tilesY + 1) * tempCollider.size.y * r
        );
        BoardManager.inst.transform.position = new Vector3(randomPos.x, BoardManager.inst.transform.position.y + randomPos.y, BoardManager.inst.transform.position.z);
        BoardManager.inst.transform.localScale = new Vector3(r, r, 1);

        // From here on r also includes the app scale, so the grid's on-screen size is boardSize *
        // r.
        r = r * appScale;
        transform.root.localScale = new Vector3(r, r, 1);
        float boardPixelSize = boardSize * r;
        float hiddenBoardSize = (Screen.height - boardSize * r) - 95f * appScale;
        // Centre for the board between the screen top and the grid height, offset by 20 *
        // appScale. The camera moves down by it and the board manager by its difference from
        // hiddenBoardSize, divided by appScale.
        float desiredBoardCenter = (20 * appScale + Screen.height - boardPixelSize) * 0.5f;
        Main.inst.camera.transform.position = new Vector3(0, -desiredBoardCenter, Main.inst.camera.transform.position.z);
        BoardManager.inst.transform.position = new Vector3(BoardManager.inst.transform.position.x, BoardManager.inst.transform.position.y + ((desiredBoardCenter - hiddenBoardSize) * (1f / appScale)), BoardManager.inst.transform.position.z);

        Background.inst.transform.localScale = new Vector3(appScale, appScale, 1);
        Background.inst.SetBoardMaskTopY(Screen.height + (218) * appScale - (Screen.height - boardPixelSize));

        //initialise all sprites in our grid
        TileSprite sprite;
        for (int j = 0; j < tilesY; ++j)
        {
            for (int i = 0; i < tilesX; ++i)
            {
                // Row-major id. Left/right links stay within the row; bottom is id - tilesX and
                // top is id + tilesX because rows go upward. Edge tiles get null links.
                int id = j * tilesX + i;
                sprite = GetTileSprite(id);
                sprite.id = id;
                sprite.SetupSprite();

                sprite.left = (i > 0 ? GetTileSprite(id - 1) : null);
                sprite.right = (i < tilesX - 1 ? GetTileSprite(id + 1) : null);
                sprite.bottom = (j > 0 ? GetTileSprite(id - tilesX) : null);
                sprite.top = (j < tilesY - 1 ? GetTileSprite(id + tilesX) : null);
            }
        }        

        // Stored after linking. Syncing _debugTiles stops Update from rebuilding again straight
        // away.
        _tilesX = tilesX;
        _tilesY = tilesY;
        _debugTiles = _tilesX;
        // In final scaled units; SetupNode uses it to place cubes and TileSprite uses it for
        // collision offsets.
        halfTileSize = tempCollider.size.x * 0.5f * r;

        Main.inst.SetupBoard(true);
    }

    #endregion

    #region GETTERS

    private TileSprite GetTileSprite(int id)
    {
        return GetTileSprite(boardTiles[id]);
    }

    /// <summary>
    /// Expects 0 &lt;= col &lt; _tilesX and 0 &lt;= row &lt; _tilesY; only the flat index reaches
    /// the list.
    /// </summary>
    public TileSprite GetTileSprite(int col, int row)
    {
        return GetTileSprite(row * _tilesX + col);
    }

    public TileSprite GetTileSprite(Transform t)
    {
        return t.gameObject.GetComponent<TileSprite>();
    }

    /// <summary>
    /// Marks the tile as a key node of pathElement. The cube goes a fifth of a half tile above the
    /// tile's bottom edge, with depth (row - _tilesY) * 0.1: -0.5 for row 0 of 5 and -0.1 for row
    /// 4.
    /// </summary>
    public void SetupNode(int col, int row, ELEMENT element, ELEMENT pathElement)
    {
        TileSprite tile = GetTileSprite(row * _tilesX + col);        
        tile.keyElement = pathElement;
        CubeManager.inst.SpawnCube(
            element, 
            pathElement, 
            tile.transform.position.x,
            tile.transform.position.y - halfTileSize + halfTileSize * 0.2f,
            ( row - _tilesY ) * 0.1f
        );
    }

    #endregion

    #region DEBUG

    /// <summary>
    /// A full reset sets every size field to size and rebuilds; otherwise only the paths are
    /// cleared.
    /// </summary>
    public void DebugResetBoard(int size, bool fullReset)
    {
        if (fullReset)
        {
            _tilesX = _tilesY = tilesX = tilesY = size;
            Reset();        
        }
        else
            SoftReset();
    }

    #endregion
}

/// <summary>
/// Ordered chain of tiles for one element. The tiles list follows the next links from head to tail.
/// </summary>
public class TilePath
{
	public int id;
	public ELEMENT element;
    public List<TileSprite> tiles = new List<TileSprite>();
    public List<TileSprite> softBreakTiles;
    public TileSprite head;
    public TileSprite tail;
    public bool completed;
    public bool softBreak;
    public bool hardBreak;
    public bool wasBreak;

    public static float ALPHA_KEY = 0.9f;
    public static float ALPHA_COMPLETE = 0.00002f;
    public static float ALPHA_ACTIVE = 0.00001f;

    #region INITIALISE

    public int Count
    {
        get{ return tiles.Count; }
    }

    /// <summary>
    /// Clearing each tile sets it to VOID, which redraws its sprite, before the references are
    /// dropped.
    /// </summary>
    public void Reset()
    {
		foreach ( TileSprite t in tiles )
			t.Clear();
        SoftReset();
    }

    public void SoftReset()
    {
        tiles.Clear();
        head = tail = null;        
        completed = softBreak  = hardBreak = wasBreak = false;
    }

    #endregion

    #region ADDERS

    /// <summary>
    /// Links the tile after tail and gives it the path's element, which redraws its sprite through
    /// the element setter. Reaching a key node other than head completes the path.
    /// </summary>
    public void Add(TileSprite tile)
    {
        if (head == null)
            head = tail = tile;
        else
        {
            tail.next = tile;
            tail = tile;
        }
        tiles.Add(tile);
        tile.element = element;

        if (tile.isKeyNode && tile != head)
            OnPathCompleted();

        // wasBreak follows softBreak after every add.
        wasBreak = softBreak;
    }

    /// <summary>
    /// Only lists the tile: no next link, element or head/tail change.
    /// </summary>
    public void SoftAdd(TileSprite tile)
    {
        tiles.Add(tile);
    }

    /// <summary>
    /// Clears the given tile and every tile after it. Each predecessor of a cleared tile is redrawn
    /// and unlinked, so the new tail ends with next = null. Example: [A,B,C,D] minus C leaves [A,B]
    /// with tail B. The tile must be in the list.
    /// </summary>
    public void Remove(TileSprite tile)
    {
        int tileIdx = -1;
        TileSprite t = null;
        for (int i = 0; i < tiles.Count; ++i)
        {
            TileSprite ts = tiles[i];
            if (ts == tile)
                tileIdx = i;

            if (tileIdx > -1)
            {
                ts.Clear();
                if (t != null)
                {
                    t.ValidateSprite();
                    t.next = null;
                }
            }
            t = ts;
        }
        tiles.RemoveRange( tileIdx, tiles.Count - tileIdx);

        tail = tiles.Count > 0 ? tiles[tiles.Count - 1] : null;

        // Removing any tile makes a completed path incomplete.
        if (completed)
            OnPathBreak();
    }
    #endregion

    #region HARDBREAK
    /// <summary>
    /// The snapshot of the full chain is taken only at the first soft break while the snapshot is
    /// empty. Later breaks keep the first chain for ValidateSoftBreak and CommitHardBreak.
    /// </summary>
    public void SoftBreak(TileSprite tile)
    {
        if (softBreakTiles == null || softBreakTiles.Count == 0)
            softBreakTiles = new List<TileSprite>(tiles);
        
        softBreak = wasBreak = true;
        Remove( tile );
    }

    /// <summary>
    /// Walks the snapshot in order. Empty or key tiles (other than head) are added back; non-empty
    /// tiles of this element are passed over; the walk stops at the first tile of another element.
    /// When the last snapshot tile is added back, the snapshot and both break flags are cleared.
    /// </summary>
    public void ValidateSoftBreak()
    {
        if (softBreak)
        {
            TileSprite softBreakTile; 
            for (int i = 0; i < softBreakTiles.Count; ++i)
            {
                softBreakTile = softBreakTiles[i];
                if (softBreakTile.isEmpty || softBreakTile.isKeyNode )
                {
                    if (softBreakTile != head)
                    {
                       softBreakTile.next = null;
                       Add(softBreakTile);
                       softBreakTile.next = (i + 1 < softBreakTiles.Count ? softBreakTiles[i + 1] : null);
                        if (softBreakTile.next == null)
                        {
                            softBreakTiles.Clear();
                            softBreak = hardBreak = false;
                            break;
                        }
                    }
                }
                else if (softBreakTile.element != element)
                    break;
            }
        }
    }

    /// <summary>
    /// With a soft break pending, the chain is rebuilt from the snapshot and cut at the first tile
    /// whose element differs. Underlay sprites after that tile are despawned and hardBreak is set;
    /// wasBreak always ends false.
    /// </summary>
    public void CommitHardBreak()
    {
        hardBreak = false;
        if (softBreak)
        {
            tiles.Clear();
            tiles = new List<TileSprite>(softBreakTiles);
            softBreakTiles.Clear();
            softBreak = false;

            for (int i = 0; i < tiles.Count; ++i)
            {
                TileSprite softBreakTile = tiles[i];
                if (softBreakTile.element != element)
                {
                    for (int j = i + 1; j < tiles.Count; ++j)
                        PathUnderlayManager.inst.DespawnPathUnderlaySprite(tiles[j]);
                    tiles.RemoveRange(i, tiles.Count - i);
                    tail = tiles[tiles.Count - 1];
                    tail.next = null;
                    hardBreak = true;
                }
            }
        }

        wasBreak = false;
    }
    #endregion

    #region GETTERS

    public bool Contains(TileSprite tile)
    {
        return tiles.Contains(tile);
    }

    /// <summary>
    /// Redraws the tile before the new tail so it joins the link; there are at least two tiles,
    /// since Add calls this only for a non-head tile.
    /// </summary>
    public void OnPathCompleted()
    {
        tiles[tiles.Count - 2].ValidateSprite();
        completed = true;
    }

    public void OnPathBreak()
    {
        completed = false;
    }

    #endregion
}
