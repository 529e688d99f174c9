/*
 * Spawns cube characters from per-element prefabs into lazily created pools and keeps a list of
 * the cube transforms it spawns. It also forwards state changes to the cubes of a path's element,
 * pairing cubes in list order. When a path completes, it turns the first two matching cubes toward
 * each other. DespawnAllCubes empties the list and can destroy both pools.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CubeManager : MonoBehaviour {

    public static CubeManager inst;

    private SpawnPool cubePool;

    public Transform[] cubePrefabs;

    private List<Transform> cubeList = new List<Transform>();

    private Dictionary<ELEMENT, Transform> prefabDict = new Dictionary<ELEMENT, Transform>();

    public SpawnPool fxPool;

    public Transform fxPrefab;

    #region MONOBEHAVIOUR_METHODS
    void Awake() {
        inst = this;
        DontDestroyOnLoad(gameObject);
    }

    #endregion

    #region PUBLIC_METHODS

    public int PairCount {
        get {
            // A right shift by one halves the count and drops any remainder, e.g. 5 cubes give 2
            // pairs.
            return cubeList.Count >> 1;
        }
    }

    #region EVENT_METHODS
    /// <summary>
    /// The prefab is chosen by element, but the cube's logical element comes from pathElement.
    /// Pools are created on first use, and each prefab is registered with the cube pool once. The
    /// cube is placed at the given x, y plus the prefab's own offset, and at the given z plus the
    /// parent's z.
    /// </summary>
    public void SpawnCube (ELEMENT element, ELEMENT pathElement, float x, float y, float z) {
        Transform cubePrefab = cubePrefabs[(int)element];
        if (cubePool == null) {
            cubePool = PoolManager.Pools.Create ("CubeAnim");
            cubePool.transform.parent = transform;
            cubePool.transform.localScale = Vector3.one;
        }

        if (fxPool == null) {
            fxPool = PoolManager.Pools.Create ("CubeFx");
            fxPool.transform.parent = transform;
            fxPool.transform.localScale = Vector3.one;
            fxPool.CreatePrefabPool(new PrefabPool(fxPrefab));
        }

        if (!prefabDict.ContainsKey (element)) {
            prefabDict[element] = cubePrefab;
            cubePool.CreatePrefabPool (new PrefabPool (cubePrefab));
        }

        Vector3 cubePos = new Vector3 (x + cubePrefab.position.x, y + cubePrefab.position.y, z + transform.parent.position.z);
        Transform cubeTrans = cubePool.Spawn (cubePrefab, cubePos, Quaternion.identity);
        CubeAnim cubeAnim = GetCubeAnim (cubeTrans);
        cubeAnim.element = pathElement;
        cubeAnim.pool = cubePool;
        cubeAnim.fxPool = fxPool;
        cubeAnim.fxPrefab = fxPrefab;
        cubeList.Add (cubeTrans);
    }

    public void DespawnAllCubes(bool destroyPool) {
        while (cubeList.Count > 0) {
            // Each cube despawns itself, possibly after its sound ends, and is taken off the front
            // of the list until it is empty.
            GetCubeAnim(0).Despawn();
            cubeList.RemoveAt(0);
        }

        if (fxPool != null) {
            fxPool.DespawnAll();
        }

        // Destroying the pools clears the references, so the next SpawnCube creates them again.
        if (destroyPool) {
            if (cubePool != null) {
                PoolManager.Pools.Destroy("CubeAnim");
                cubePool = null;
            }
            if (fxPool != null) {
                PoolManager.Pools.Destroy("CubeFx");
                fxPool = null;
            }
        }
    }

    public bool isAllCubeFxFinished {
        get {
            // Also true when no effect pool exists yet.
            return (fxPool == null || fxPool.Count == 0);
        }
    }

    #endregion

    #endregion

    #region PRIVATE_METHODS
    private CubeAnim GetCubeAnim(int id) {
        return GetCubeAnim(cubeList[id]);
    }
    private CubeAnim GetCubeAnim(Transform t) {
        return t.gameObject.GetComponent("CubeAnim") as CubeAnim;
    }

    #endregion

    #region EVENT_METHODS

    /// <summary>
    /// Coroutine that applies a state to every cube whose element matches the path. It iterates
    /// over a copy, so changes to cubeList during the waits do not disturb the loop. Matching cubes
    /// that change are paired in order: the first gets no partner, the second gets the first, and
    /// so on. There are 10 to 50 ms waits between cubes, plus one before each cube on a hard break.
    /// </summary>
    public IEnumerator SetAnimState(ANIM_STATE animState, TilePath path, bool gameEnded) {
        bool playSound = true;
        List<Transform> tempList = new List<Transform>(cubeList);
        CubeAnim firstCube = null;
        foreach(Transform t in tempList) {
            CubeAnim cube = GetCubeAnim(t);
            if (cube.element == path.element) {
                if (path.hardBreak) {
                    yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.05f));
                }
                // Compares against the cube's pending state, so a change that is already queued is
                // not sent twice.
                if (cube.animState != animState || gameEnded) {
                    if (!cube.despawning) {
                        cube.SetAnimState(animState, path, gameEnded, playSound, firstCube);
                        if (firstCube == null) {
                            firstCube = cube;
                            if (animState == ANIM_STATE.ACTIVE) {
                                // For ACTIVE only the first cube to change plays a sound; all
                                // later cubes in this pass stay silent.
                                playSound = false;
                            }
                        }
                        else {
                            // Resetting the partner means the third cube starts a new pair instead
                            // of pairing with the first.
                            firstCube = null;
                        }
                        yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.05f));
                    }
                }
            }
        }
        tempList.Clear();
    }

    public void OnPathCompleted(ELEMENT element) {
        ArrayList cubeArray = new ArrayList();
        foreach (Transform t in cubeList) {
            CubeAnim cube = GetCubeAnim(t);
            if (cube.element == element) {
                cubeArray.Add(cube);
            }
        }

        // With fewer than two cubes of the element there is no pair to turn.
        if (cubeArray.Count < 2) {
            return;
        }

        var cube0 = cubeArray[0] as CubeAnim;
        var cube1 = cubeArray[1] as CubeAnim;
        // The right-hand cube gets negative x scale and the left-hand one positive.
        // CubeAnim.Update uses the same rule, so the two face each other. Cubes at equal x are
        // left as they are.
        if (cube0.transform.position.x > cube1.transform.position.x) {
            if (cube0.transform.localScale.x > 0) {
                cube0.FlipX();
            }
            if (cube1.transform.localScale.x < 0) {
                cube1.FlipX();
            }
        }
        else if (cube0.transform.position.x < cube1.transform.position.x) {
            if (cube0.transform.localScale.x < 0) {
                cube0.FlipX();
            }
            if (cube1.transform.localScale.x > 0) {
                cube1.FlipX();
            }
        }

    }

    #endregion
}
