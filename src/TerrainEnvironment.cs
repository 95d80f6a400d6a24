using UnityEngine;

/// <summary>
/// The look of one run: sky, background, clouds, foreground, fog and the three terrain layers.
/// Name picks the matching skins of ornaments and obstacles (lower-cased).
/// </summary>
public class TerrainEnvironment
{
    public string Name;

    public Sprite SkySprite;
    public Texture BackgroundTexture;
    public Texture CloudsDownTexture;
    public Texture CloudsMidTexture;
    public Texture CloudsTopTexture;
    public Texture ForegroundTexture;
    public Texture GrassParticleTexture;
    public Color FogTint = Color.white;

    public TerrainLayer MainLayer = new TerrainLayer();
    public TerrainLayer CaveLayer = new TerrainLayer();
    public TerrainLayer ParallaxLayer = new TerrainLayer();
}
