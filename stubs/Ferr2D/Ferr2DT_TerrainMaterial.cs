// Stand-in for Ferr2D's terrain material asset: art, so it holds nothing.
using UnityEngine;

public class Ferr2DT_TerrainMaterial : MonoBehaviour
{
}
