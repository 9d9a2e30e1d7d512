using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps fixed-size pools of inactive copies of prefabs, one pool per entry in objectsInPool.
/// </summary>
public class PoolManager : MonoBehaviour
{
    private static PoolManager _instance;

    public GameObject[] objectsInPool;
    /// <summary>
    /// Must hold at least as many entries as objectsInPool, one size per prefab.
    /// </summary>
    public byte[] poolSizes;

    private List<GameObject[]> pools; 

    void Awake()
    {
        _instance = this;

        pools = new List<GameObject[]>(objectsInPool.Length);

        for (byte i = 0; i < objectsInPool.Length; i++)
        {
            AddObjectToPool(objectsInPool[i], poolSizes[i]);
        }
    }

    void Start()
    {

    }

    void Update()
    {
        
    }

    /// <summary>
    /// Obtains the GameObject at a specific index in the pool. Also sets it to be active.
    /// </summary>
    /// <param name="index">The index to search in the pool at</param>
    /// <returns></returns>
    public static GameObject GetPooledObject(byte index)
    {
        if (index >= _instance.pools.Count || index < 0)
        {
            return null;
        }
        for (byte i = 0; i < _instance.pools[index].Length; i++)
        {
            // Null entries are skipped, so destroyed pool members just shrink the pool.
            if (_instance.pools[index][i] && !_instance.pools[index][i].active)
            {
                _instance.pools[index][i].SetActive(true);
                return _instance.pools[index][i];
            }
        }

        // Returns null when every object in the pool is active; the pool does not grow.
        return null;
    }

    /// <summary>
    /// Deactivates a GameObject that was returned by GetPooledObject. Returns the object to the pool.
    /// </summary>
    /// <param name="go">The GameObject to be returned</param>
    public static void ReturnToPool(GameObject go)
    {
        if (go != null)
        {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Adds a specific GameObject to the list of objects in the pool during runtime. Does not persist on scene loads.
    /// </summary>
    /// <param name="go">The prefab of the GameObject to add to the pool</param>
    /// <returns>A byte that specifies the index of the new pool that this object was added to</returns>
    public static byte AddObjectToPool(GameObject go, byte poolSize)
    {
        GameObject[] pool = new GameObject[poolSize];
        for (byte i = 0; i < poolSize; i++)
        {
            pool[i] = Instantiate(go);
            pool[i].SetActive(false);
            pool[i].transform.SetParent(_instance.transform);
        }
        _instance.pools.Add(pool);
        // Pool indices are bytes, so more than 256 pools cannot be addressed.
        return (byte) (_instance.pools.Count - 1);
    }
}
