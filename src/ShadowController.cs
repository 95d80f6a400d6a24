/*
 * Places a shadow sprite on the Floor layer below a followed collider every fixed step. A downward
 * ray of maxDistance starts at the collider's offset centre and takes the first hit that is not an
 * obstacle. The sprite is rotated to that surface's normal. The distance to the hit maps alpha
 * from 1 down to 0 and scale from 1 up to maxScale.
 */
using UnityEngine;

public class ShadowController : MonoBehaviour {

    public Collider2D followedCollider;

    public float maxDistance;
    public float maxScale;

    private int groundLayer;

    private SpriteRenderer spriteRenderer;

    // Use this for initialization
    void Start () {
        groundLayer = LayerMask.GetMask("Floor");
        spriteRenderer = GetComponent<SpriteRenderer>();
    }
	
	void FixedUpdate () {
        Vector2 objectPosition = followedCollider.transform.position;
        Vector2 collisionOffset = followedCollider.offset;
        Vector2 origin = objectPosition + collisionOffset;
        RaycastHit2D[] hits = Physics2D.RaycastAll(origin, Vector2.down, maxDistance, groundLayer);

        Vector2 position = Vector2.zero;
        float angle = 0;

        // The loop stops at the first hit without an ObstacleController, so obstacles do not catch
        // the shadow.
        for (int i = 0, l = hits.Length; i < l; ++i) {
            RaycastHit2D hit = hits[i];
            //ignore obstacles
            if (hit.transform.GetComponent<ObstacleController>() != null) {
                continue;
            }
            position = hit.point;
            Vector2 normal = hit.normal;
            // The angle between straight down and the normal. Flat ground with normal (0, 1) gives
            // 180. A normal leaning left makes the angle negative.
            angle = Vector2.Angle(Vector2.down, normal);
            if(normal.x < 0) {
                angle *= -1;
            }
            break;
        }

        // Clamping keeps the mapped values within their ranges.
        float distance = Mathf.Clamp(Vector2.Distance(origin, position), 0, maxDistance);
        float alpha = MathUtils.Map(distance, 0, maxDistance, 1, 0);
        float scale = MathUtils.Map(distance, 0, maxDistance, 1, maxScale);
        // At zero distance the shadow is hidden completely rather than drawn at full size.
        if(Mathf.Approximately(distance, 0)) {
            alpha = 0;
            scale = 0;
        }
        transform.position = position;
        transform.localEulerAngles = new Vector3(0, 0, angle);
        transform.localScale = new Vector3(scale, scale, 1);
        Color color = Color.white;
        color.a = alpha;
        spriteRenderer.color = color;
	}
}
