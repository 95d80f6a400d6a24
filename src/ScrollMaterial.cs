/*
 * Scrolls this renderer's main texture sideways to follow the target's x position.
 */
using UnityEngine;

public class ScrollMaterial : MonoBehaviour {
  Renderer renderer;
  public Transform target;
  public float multiplier;

	void Awake () {
    renderer = GetComponent<Renderer>();
	}
	
	void Update () {
    // For example, x 4 with multiplier 0.5 gives a horizontal offset of 2.
    var step = target.position.x * multiplier;
    renderer.material.SetTextureOffset ("_MainTex", new Vector2(step, 0));
	}
}
