/*
 * Acts as a spawn point inside a terrain layer. Awake takes the sorting order, sorting layer and
 * tint from the parent's renderer and Ferr2D terrain unless custom values are set. It also builds
 * a weight table from the listed prefabs and destroys any children placed in the scene. On each
 * enable, Setup picks a prefab by weight, takes an instance from the pool, places it at this
 * object's origin, and copies the sorting and tint settings onto every renderer in its hierarchy.
 * Setup then passes the lowercased environment name to ornament and obstacle components and sets
 * up coins. FreeInstance gives the spawned children back to the pool.
 */
using SweetMeat;
using System.Collections.Generic;
using UnityEngine;
using WeltaTro;

public class ChunkObject : MonoBehaviour {

    public bool autoPosition;
    public float yOffset;
    public bool autoRotation;

    public bool parallax;
    public float z;

    public bool sort;
    public bool customOrder;
    public int sortingOrder;
    public bool customLayer;
    public string sortingLayerName;

    public bool tint;
    public bool customTint;
    public Color tintColor;

    public List<ObjectIntPair> objects = new List<ObjectIntPair>();
    /// <summary>
    /// Built in Awake from objects. A prefab listed more than once keeps its largest weight, so
    /// (rock, 2) and (rock, 5) give rock a weight of 5. Null prefabs are skipped.
    /// </summary>
    private Dictionary<GameObject, int> weights = new Dictionary<GameObject, int>();

    // Use this for initialization
    void Awake () {
        // Both components are fetched from the parent even when every value is custom, but they
        // are only read when the matching custom flag is off.
        Renderer renderer = transform.parent.GetComponent<Renderer>();
        Ferr2DT_PathTerrain terrain = transform.parent.GetComponent<Ferr2DT_PathTerrain>();
        if (!customOrder) {
            sortingOrder = renderer.sortingOrder;
        }
        if(!customLayer) {
            sortingLayerName = renderer.sortingLayerName;
        }
        if (!customTint) {
            tintColor = terrain.vertexColor;
        }
        weights.Clear();
        for (int i = 0, l = objects.Count; i < l; ++i) {
            GameObject prefab = objects[i].first;
            if (prefab != null) {
                int weight = objects[i].second;
                if (!weights.ContainsKey(prefab)) {
                    weights.Add(prefab, weight);
                } else if (weight > weights[prefab]) {
                    weights[prefab] = weight;
                }
            }
        }
        // Children left in the scene are removed so that only pooled instances from Setup appear
        // under this object.
        for (int i = transform.childCount - 1; i >= 0; --i) {
            GameObject child = transform.GetChild(i).gameObject;
            Destroy(child);
        }
    }

    private void OnEnable() {
        Setup();
    }

    public void Setup() {
        // Pool instances are looked up by the hash of the chosen prefab's name, so the pool must
        // hold an entry under that same name.
        GameObject prefab = WeightedRandomizer.From(weights).TakeOne();
        int hash = prefab.name.GetHashCode();
        GameObject obj = Pool.GetInstance(hash);
        Transform transform = obj.transform;
        transform.SetParent(this.transform);
        // With parallax on, the instance sits z units along local z. Otherwise it sits at the
        // local origin.
        transform.localPosition = new Vector3(0, 0, parallax ? z : 0);
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
        UpdateRenderers(obj);

        string environment = Session.Environment.Name.ToLower();
        OrnamentController ornament = obj.GetComponent<OrnamentController>();
        if (ornament != null) {
            ornament.Setup(environment);
        }
        ObstacleController obstacle = obj.GetComponent<ObstacleController>();
        if(obstacle != null) {
            obstacle.Setup(environment);
        }
        CoinController coin = obj.GetComponent<CoinController>();
        if(coin != null) {
            coin.Setup();
        }
    }

    public void FreeInstance() {
        // Walking backwards keeps child indices valid as instances are handed back or destroyed.
        for (int i = transform.childCount - 1; i >= 0; --i) {
            GameObject child = transform.GetChild(i).gameObject;
            bool pooled = Pool.FreeInstance(child);
            if (!pooled) {
                Destroy(child);
            }
        }
    }

    /// <summary>
    /// Recurses depth-first into every child, so nested renderers receive the same sorting and
    /// tint.
    /// </summary>
    public void UpdateRenderers(GameObject obj) {
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null) {
            if (sort) {
                renderer.sortingOrder = sortingOrder;
                renderer.sortingLayerName = sortingLayerName;
            }
            if (tint) {
                // Writing through renderer.materials gives this renderer its own material copies,
                // so the tint does not change the shared materials of other objects.
                for(int i = 0, l = renderer.materials.Length; i < l; ++i) {
                    renderer.materials[i].color = tintColor;
                }
                
            }
        }
        Transform transform = obj.transform;
        for (int i = 0, l = transform.childCount; i < l; ++i) {
            UpdateRenderers(transform.GetChild(i).gameObject);
        }
    }
}
