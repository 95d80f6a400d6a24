using UnityEngine;

/// <summary>
/// Sorting for a renderer made at run time, which has no inspector of its own (such as the mesh
/// mask of a chunk): the sorting layer and order, and the render queue of each of its materials.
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
            renderer.sortingLayerID = sortingLayerID;
            renderer.sortingOrder = sortingOrder;
            Material[] materials = renderer.materials;
            for (int i = 0; i < materials.Length && i < renderQueues.Length; i++)
            {
                materials[i].renderQueue = renderQueues[i];
            }
        }
    }
}
