// Stand-in for Ferr2D's path terrain (no mesh is built here): keeps its terrain material and vertex colour.
using UnityEngine;

public class Ferr2DT_PathTerrain : MonoBehaviour
{
    public Color vertexColor = Color.white;
    public Ferr2DT_TerrainMaterial terrainMaterial;

    public void SetMaterial(Ferr2DT_TerrainMaterial aMaterial)
    {
        terrainMaterial = aMaterial;
    }
}
