/*
 * Keeps one underlay sprite per tile id, spawned into a lazily created "PathUnderlay" pool and
 * tracked in a list. Respawning a tile that already has an underlay only recolours it with the
 * tile's element. Underlays can be removed by element, by tile or all at once. Entries enter the
 * list only after the pool exists, so the despawn methods can use it whenever the list has items.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PathUnderlayManager : MonoBehaviour {

    public static PathUnderlayManager inst;

    public Transform pathUnderlayPrefab;

    private SpawnPool pathUnderlayPool;

    private List<PathUnderlaySprite> pathUnderlayList = new List<PathUnderlaySprite>();

    #region MONOBEHAVIOUR_METHODS
    void Awake() {
        inst = this;
        DontDestroyOnLoad(gameObject);
    }
    #endregion

    #region PRIVATE_METHODS
    /// <summary>
    /// Linear search by tile id; a match is recoloured and no new sprite is spawned.
    /// </summary>
    private void SetupPathUnderlaySprite(TileSprite tile, float x, float y) {
        foreach (PathUnderlaySprite underlaySprite in pathUnderlayList) {
            if (underlaySprite.tileId == tile.id) {
                underlaySprite.element = tile.element;
                return;
            }
        }
        if (pathUnderlayPool == null) {
            pathUnderlayPool = PoolManager.Pools.Create("PathUnderlay");
            pathUnderlayPool.transform.parent = transform;
            pathUnderlayPool.transform.localScale = Vector3.one;
            PrefabPool prefabPool = new PrefabPool(pathUnderlayPrefab);
            pathUnderlayPool.CreatePrefabPool(prefabPool);
        }

        // Uses this object's z rather than the tile's.
        Vector3 pos = new Vector3(x, y, transform.position.z);
        Transform underlayTrans = pathUnderlayPool.Spawn(pathUnderlayPrefab, pos, pathUnderlayPrefab.localRotation);
        underlayTrans.localScale = Vector3.one;
        PathUnderlaySprite pathUnderlaySprite = GetPathUnderlaySprite(underlayTrans);
        pathUnderlaySprite.tileId = tile.id;
        pathUnderlaySprite.element = tile.element;
        pathUnderlayList.Add(pathUnderlaySprite);
    }

    private PathUnderlaySprite GetPathUnderlaySprite(Transform t) {
        return t.gameObject.GetComponent<PathUnderlaySprite>();
    }
    #endregion

    #region PUBLIC_METHODS
    public void SpawnPathUnderlay(TilePath tilePath) {
        foreach (TileSprite tile in tilePath.tiles) {
            SetupPathUnderlaySprite(tile, tile.transform.position.x, tile.transform.position.y);
        }
    }

    public void DespawnPathUnderlay(ELEMENT element) {
        // Walking backwards keeps the remaining indices valid as matching entries are removed.
        for (int i = pathUnderlayList.Count - 1; i >= 0; i--) {
            PathUnderlaySprite spr = pathUnderlayList[i];
            if (spr.element == element && pathUnderlayList.Contains(spr)) {
                pathUnderlayList.Remove(spr);
                pathUnderlayPool.Despawn(spr.transform);
            }
        }
    }

    public void Despawn() {
        while (pathUnderlayList.Count > 0) {
            PathUnderlaySprite tempSpr = pathUnderlayList[0];
            pathUnderlayList.Remove(tempSpr);
            pathUnderlayPool.Despawn(tempSpr.transform);
        }
    }

    /// <summary>
    /// Leaving the loop right after Remove is required, because continuing a foreach over a
    /// modified list throws.
    /// </summary>
    public void DespawnPathUnderlaySprite(TileSprite t) {
        foreach (PathUnderlaySprite pathUnderlaySprite in pathUnderlayList) {
            if (pathUnderlaySprite.tileId == t.id) {
                pathUnderlayList.Remove(pathUnderlaySprite);
                pathUnderlayPool.Despawn(pathUnderlaySprite.transform);
                break;
            }
        }
    }

    public void DestroyPool() {
        if (pathUnderlayPool != null) {
            PoolManager.Pools.Destroy("PathUnderlay");
            pathUnderlayPool = null;
        }
    }

    #endregion
}
