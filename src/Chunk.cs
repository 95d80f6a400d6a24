/*
 * Marks out one terrain section. Every frame it measures where its start and end points, and the
 * same points on its parallax layer, fall on the main camera's horizontal viewport axis, and
 * exposes these through read-only properties. Sections of type 1 or 3 add their object name to the
 * session once their start passes the left viewport edge. FreeObjects hands the children of the
 * main and parallax layers back to the pool or destroys them. ActivateMask and DeactivateMask add
 * and remove a mesh copy that sits over the first main layer. Enabling resets the measurement and
 * notification flags and removes any mask.
 */
using SweetMeat;
using System.Collections.Generic;
using UnityEngine;
using WeltaTro;

public class Chunk : MonoBehaviour {

    private GameObject maskLayer;

    /// <summary>
    /// Keeps -1 until assigned, and -1 matches neither of the types that Update checks for
    /// notification.
    /// </summary>
    [HideInInspector]
    public int type = -1;
    [HideInInspector]
    public int threatIndex = -1;
    public GameObject parallaxLayer;
    public List<GameObject> mainLayers = new List<GameObject>();
    public List<GameObject> mainMockupLayers = new List<GameObject>();
    public List<GameObject> caveLayers = new List<GameObject>();
    /// <summary>
    /// Offset from the chunk's own position. Update adds it both to the transform position and to
    /// the parallax layer position to find the two end points.
    /// </summary>
    public Vector3 endPoint;

    /// <summary>
    /// Stays false after enabling until the first Update has run, so readers can tell whether the
    /// four viewport values belong to this activation.
    /// </summary>
    private bool vxCalculated;
    /// <summary>
    /// Makes sure the name is added to the session at most once per activation.
    /// </summary>
    private bool notified;
    private float startPointVX;
    private float fartherStartPointVX;
    private float endPointVX;
    private float fartherEndPointVX;

    public bool VXCalculated {
        get {
            return vxCalculated;
        }
    }

    public float StartPointVX {
        get {
            return startPointVX;
        }
    }

    public float FartherStartPointVX {
        get {
            return fartherStartPointVX;
        }
    }

    public float EndPointVX {
        get {
            return endPointVX;
        }
    }

    public float FartherEndPointVX {
        get {
            return fartherEndPointVX;
        }
    }

    private void OnEnable() {
        vxCalculated = false;
        notified = false;
        DeactivateMask();
    }

    void Update() {
        vxCalculated = true;
        Vector3 startPoint = transform.position;
        // Viewport x is 0 at the left camera edge and 1 at the right. A start value of -0.2, for
        // example, means the chunk's start is already off screen to the left.
        startPointVX = Camera.main.WorldToViewportPoint(startPoint).x;
        if(type == 1 || type == 3) {
            // Uses <= 0, so the notice fires on the first frame the start reaches or passes the
            // left edge.
            if(!notified && startPointVX <= 0) {
                Session.instantiatedChunksNames.Add(gameObject.name);
                notified = true;
            }
        }

        Vector3 fartherStartPoint = parallaxLayer.transform.position;
        fartherStartPointVX = Camera.main.WorldToViewportPoint(fartherStartPoint).x;
        // This local hides the endPoint field, which is why the offset is read through
        // this.endPoint.
        Vector3 endPoint = transform.position + this.endPoint;
        endPointVX = Camera.main.WorldToViewportPoint(endPoint).x;

        Vector3 fartherEndPoint = parallaxLayer.transform.position + this.endPoint;
        fartherEndPointVX = Camera.main.WorldToViewportPoint(fartherEndPoint).x;
    }

    public void FreeObjects() {
        for(int i = 0, l = mainLayers.Count; i < l; ++i) {
            Transform currentTransform = mainLayers[i].transform;
            // Walking from the last child down keeps the remaining indices valid if a child leaves
            // this parent while it is being freed.
            for (int j = currentTransform.childCount - 1; j >= 0; --j) {
                GameObject child = currentTransform.GetChild(j).gameObject;
                //ordered pooling here
                ChunkObject chunkObject = child.GetComponent<ChunkObject>();
                // A ChunkObject releases the instances it spawned rather than being pooled itself,
                // so the spawn point stays on the chunk for the next use.
                if (chunkObject != null) {
                    chunkObject.FreeInstance();
                    continue;
                }
                // Children that the pool does not take back are destroyed instead.
                bool pooled = Pool.FreeInstance(child);
                if (!pooled) {
                    //destroy
                    Destroy(child);
                }
            }
        }
        Transform transform = parallaxLayer.transform;
        // The parallax layer is emptied by the same rules as the main layers.
        for (int j = transform.childCount - 1; j >= 0; --j) {
            GameObject child = transform.GetChild(j).gameObject;
            //ordered pooling here
            ChunkObject chunkObject = child.GetComponent<ChunkObject>();
            if (chunkObject != null) {
                chunkObject.FreeInstance();
                continue;
            }
            bool pooled = Pool.FreeInstance(child);
            if (!pooled) {
                //destroy
                Destroy(child);
            }
        }
    }

    /// <summary>
    /// Needs at least one main layer, and the first one must have a MeshFilter, because its mesh
    /// shape is reused for the mask.
    /// </summary>
    public void ActivateMask() {
        GameObject tile = mainLayers[0];
        Mesh mesh = tile.GetComponent<MeshFilter>().mesh;
        maskLayer = new GameObject("Mask");
        maskLayer.transform.parent = transform;
        // The mask is offset 0.1 along local negative z from the chunk and keeps the chunk's
        // scale.
        maskLayer.transform.localPosition = new Vector3(0, 0, -0.1f);
        maskLayer.transform.localScale = Vector3.one;
        MeshRenderer meshRenderer = maskLayer.AddComponent<MeshRenderer>();
        MeshFilter meshFilter = maskLayer.AddComponent<MeshFilter>();
        meshFilter.mesh = mesh;
        meshRenderer.material = Resources.Load<Material>("Materials/Mask");
        // Sorting layer 0, order -1 and render queue 3000 are passed to SetRenderer for the mask's
        // renderer.
        SetRenderer setRenderer = maskLayer.AddComponent<SetRenderer>();
        setRenderer.sortingLayerID = 0;
        setRenderer.sortingOrder = -1;
        setRenderer.renderQueues[0] = 3000;
    }

    public void DeactivateMask() {
        Destroy(maskLayer);
        maskLayer = null;
    }
}
