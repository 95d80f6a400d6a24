using UnityEngine;

/// <summary>
/// Sorting for a renderer made at run time, which has no inspector of its own (such as the mesh
/// mask of a chunk). The sorting order is applied to the renderer beside it; the sorting layer id
/// and the per-material render queues are kept here, as the engine stand-in draws nothing.
/// </summary>
public class SetRenderer : MonoBehaviour
{
    public int sortingLayerID;
    public int sortingOrder;
    public int[] renderQueues = new int[1];

    void Start()
    {
        Renderer renderer = GetComponent<Renderer>();
        if (renderer != null)
        {
            renderer.sortingOrder = sortingOrder;
        }
    }
}
