/*
 * Pre-instantiates inactive copies of configured prefabs under this object, then hands them out
 * and takes them back, keying every lookup by the hash of the prefab's name. Awake creates the
 * dictionaries and Start fills them, so GetInstance and FreeInstance need Start to have run. Each
 * prefab has a free list, an active list and its original, which is cloned again whenever the free
 * list is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PoolManager : MonoBehaviour
{
    /// <summary>
    /// Each entry pairs a prefab (first) with how many copies to create at start (second).
    /// </summary>
    public List<ObjectIntPair> objects;

    private Dictionary<int, GameObject> originalCopies;
    private Dictionary<int, List<GameObject>> freeObjects;
    private Dictionary<int, List<GameObject>> activeObjects;

    private void Awake()
    {
        originalCopies = new Dictionary<int, GameObject>(objects.Count);
        freeObjects = new Dictionary<int, List<GameObject>>(objects.Count);
        activeObjects = new Dictionary<int, List<GameObject>>(objects.Count);
    }

    private void Start()
    {
        // setup dictionaries
        for (int i = 0, c = objects.Count; i < c; i++)
        {
            GameObject original = objects[i].first;
            String name = original.name;
            int nameHash = name.GetHashCode();
            originalCopies.Add(nameHash, original);

            List<GameObject> freeList = new List<GameObject>(objects[i].second);
            freeObjects.Add(nameHash, freeList);
            for (int j = 0, d = objects[i].second; j < d; j++)
            {
                GameObject go = Instantiate(original);
                // Clones are renamed to the prefab name so FreeInstance can recover the key from
                // instance.name.
                go.name = name;

                freeList.Add(go);

                go.transform.SetParent(transform);
                go.SetActive(false);
            }
            activeObjects.Add(nameHash, new List<GameObject>());
        }
    }

    /// <summary>
    /// Gives an active instance of the prefab whose name has this hash
    /// </summary>
    public GameObject GetInstance(int nameHash)
    {
        // An unknown hash makes the dictionary indexer throw rather than return null.
        List<GameObject> freeList = freeObjects[nameHash];
        GameObject go = null;
        if (freeList.Count > 0)
        {
            go = freeList[0];
            freeList.RemoveAt(0);
        }
        else
        {
            // An empty free list grows the pool: with 3 preallocated, the fourth request clones a
            // new object, which joins the free list when freed.
            GameObject original = originalCopies[nameHash];
            go = Instantiate(original);
            go.name = original.name;
        }

        Transform t = go.transform;
        t.SetParent(null);
        t.position = Vector3.zero;
        go.transform.rotation = Quaternion.identity;

        activeObjects[nameHash].Add(go);

        go.SetActive(true);
        return go;
    }
    /// <summary>
    /// Free an instance that has been returned by the pool
    /// </summary>
    public bool FreeInstance(GameObject instance)
    {
        int nameHash = instance.name.GetHashCode();

        if (!originalCopies.ContainsKey(nameHash))
        {
            return false; // instance is not from this pool, ignoring it
        }

        List<GameObject> activeList = activeObjects[nameHash];
        // Objects not currently handed out, including ones already freed, are rejected so they are
        // never queued twice.
        if (!activeList.Contains(instance))
        {
            return false;
        }

        activeList.Remove(instance);
        freeObjects[nameHash].Add(instance);

        instance.transform.SetParent(transform);
        instance.SetActive(false);
        return true;
    }
}
