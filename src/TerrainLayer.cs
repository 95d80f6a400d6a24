using UnityEngine;

/// <summary>
/// Skin of one terrain layer: the Ferr2D material and the vertex tint applied to it.
/// </summary>
public class TerrainLayer
{
    public Ferr2DT_TerrainMaterial TerrainMaterial;
    public Color Tint = Color.white;
}
