// Small working replacement for PathologicalGames' PoolManager: named SpawnPools that reuse despawned instances.
using System.Collections.Generic;
using UnityEngine;

public static class PoolManager
{
	public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
}

public class SpawnPoolsDict
{
	readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

	public SpawnPool this[string key] { get { return pools[key]; } }

	public SpawnPool Create(string poolName)
	{
		return new GameObject(poolName).AddComponent<SpawnPool>();
	}

	public bool Destroy(string poolName)
	{
		SpawnPool pool;
		if (!pools.TryGetValue(poolName, out pool)) return false;
		pools.Remove(poolName);
		Object.Destroy(pool.gameObject);
		return true;
	}

	internal void Add(SpawnPool pool) { pools[pool.poolName] = pool; }
}

public class PrefabPool
{
	public Transform prefab;
	public PrefabPool(Transform prefab) { this.prefab = prefab; }
}

public sealed class SpawnPool : MonoBehaviour
{
	public string poolName = "";
	/// <summary>Preloaded prefab pools; in a prefab or scene, set from "prefabs" (Resources paths).</summary>
	public List<PrefabPool> _perPrefabPoolOptions = new List<PrefabPool>();
	readonly List<KeyValuePair<Transform, Transform>> spawned = new List<KeyValuePair<Transform, Transform>>();
	readonly List<KeyValuePair<Transform, Transform>> despawned = new List<KeyValuePair<Transform, Transform>>();

	public Transform[] prefabs
	{
		set { foreach (Transform t in value) _perPrefabPoolOptions.Add(new PrefabPool(t)); }
	}

	void Awake()
	{
		if (poolName == "") poolName = gameObject.name;
		PoolManager.Pools.Add(this);
	}

	public int Count { get { return spawned.Count; } }

	public void CreatePrefabPool(PrefabPool prefabPool) { _perPrefabPoolOptions.Add(prefabPool); }

	public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
	{
		int i = despawned.FindIndex(p => p.Key == prefab && p.Value);
		Transform inst;
		if (i >= 0) { inst = despawned[i].Value; despawned.RemoveAt(i); }
		else
		{
			inst = (Transform)Object.Instantiate(prefab, pos, rot);
			inst.name = prefab.name;
			inst.parent = transform;
		}
		inst.position = pos;
		inst.rotation = rot;
		inst.gameObject.SetActive(true);
		spawned.Add(new KeyValuePair<Transform, Transform>(prefab, inst));
		Player.Broadcast(inst, "OnSpawned");
		return inst;
	}

	public void Despawn(Transform xform)
	{
		int i = spawned.FindIndex(p => p.Value == xform);
		if (i < 0) return;
		despawned.Add(spawned[i]);
		spawned.RemoveAt(i);
		xform.gameObject.SetActive(false);
	}

	public void DespawnAll()
	{
		foreach (KeyValuePair<Transform, Transform> p in spawned.ToArray()) Despawn(p.Value);
	}
}
