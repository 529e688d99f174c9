/*
 * Spawns animated path sprites from per-element prefabs into a lazily created "PathAnim" pool and
 * hands back the configured PathSprite. Each prefab is registered with the pool once, tracked by
 * prefabDict. DestroyPool removes the pool so that the next spawn creates it again.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathManager : MonoBehaviour {

	public static PathManager inst;

	public Transform[] pathPrefabs;

	private SpawnPool pathPool;

	private Dictionary<ELEMENT, Transform> prefabDict = new Dictionary<ELEMENT, Transform>();

	#region MONOBEHAVIOUR_METHODS
	void Awake() {
		inst = this;
		DontDestroyOnLoad (gameObject);
	}
	#endregion

	#region PUBLIC_METHODS
	public PathSprite SpawnPath(ELEMENT element, PATH_TYPE type, float x, float y) {
        bool updateColor = false;
        ELEMENT colorElement = element;
		if (pathPool == null) {
            pathPool = PoolManager.Pools.Create ("PathAnim");
            pathPool.transform.parent = transform;
            pathPool.transform.localScale = Vector3.one;
	    }

        Transform pathPrefab = pathPrefabs[(int)element];
		if (!prefabDict.ContainsKey(element)) {
			prefabDict[element] = pathPrefab;
			PrefabPool prefabPool = new PrefabPool(pathPrefab);
			pathPool.CreatePrefabPool(prefabPool);
		}

		// The sprite takes the prefab's rotation and scale, and its z comes from this object's
		// parent.
		Vector3 pathPos = new Vector3(x, y, transform.parent.position.z);
        Transform pathTrans = pathPool.Spawn(pathPrefab, pathPos, pathPrefab.rotation);
        pathTrans.localScale = pathPrefab.localScale;
        PathSprite pathSprite = GetPathSprite(pathTrans);
        // Passes false for updateColor and the element itself as the colour source.
        pathSprite.Setup(pathPool, element, type, updateColor, colorElement);
        return pathSprite;
	}

	public void DestroyPool() {
		if (pathPool != null) {
            PoolManager.Pools.Destroy("PathAnim");
	        pathPool = null;
	    }
	}
	#endregion

	#region PRIVATE_METHODS
	private PathSprite GetPathSprite(Transform t) {
        return t.gameObject.GetComponent<PathSprite>();
	}
	#endregion
}
