/*
 * Emits single foreground particles on level ground ahead of a followed object, at random spacing.
 * A countdown is drawn between minDist and maxDist and reduced each fixed step by the followed
 * object's x movement times the step length. When it drops below zero, four downward rays on the
 * Floor layer probe the ground ahead. If the ground is level enough, one particle is emitted
 * there, lowered by an amount chosen from the object's z. Pause and Play stop and resume this
 * check.
 */
using UnityEngine;

public class ForegroundController : MonoBehaviour {

    public Transform followObject;
    
    public float minDist = 5;
    public float maxDist = 10;

    public ParticleSystem particles;

    private float distance;
    private float lastDistance;

    private int groundLayer;

    public bool paused;

	// Use this for initialization
	void Start () {
        distance = Random.Range(minDist, maxDist);
        // lastDistance holds the followed object's x from the previous step, not a distance.
        lastDistance = followObject.position.x;
        groundLayer = LayerMask.GetMask("Floor");
    }
	
	void FixedUpdate () {
        if (paused) {
            return;
        }

        // Moving 0.5 units in one step with a fixedDeltaTime of 0.02 lowers the countdown by 0.01.
        distance -= (followObject.position.x - lastDistance) * Time.fixedDeltaTime;
        lastDistance = followObject.position.x;
        if(distance < 0) {
            // Three rays start 5 units up at x offsets 12, 15 and 18. A fourth starts 20 units up
            // at offset 25. Each ray is 50 units long.
            RaycastHit2D[] hits0 = Physics2D.RaycastAll(followObject.position + new Vector3(15, 5), Vector2.down, 50, groundLayer);
            RaycastHit2D[] hits1 = Physics2D.RaycastAll(followObject.position + new Vector3(12, 5), Vector2.down, 50, groundLayer);
            RaycastHit2D[] hits2 = Physics2D.RaycastAll(followObject.position + new Vector3(18, 5), Vector2.down, 50, groundLayer);
            RaycastHit2D[] hits3 = Physics2D.RaycastAll(followObject.position + new Vector3(25, 20), Vector2.down, 50, groundLayer);

            Vector2 position = Vector2.zero;
            Vector2 pos1, pos2;
            pos1 = pos2 = Vector2.zero;

            float minY = 0;
            float maxY = 0;
            // The ground is probed only when the middle ray hits exactly once. Otherwise position
            // stays zero and no particle is emitted.
            if(hits0.Length == 1) {
                position = hits0[0].point;
                maxY = position.y;
                pos1 = pos2 = position;
                if(hits1.Length > 0) {
                    // The last element of each hit array is used, which is the farthest hit along
                    // the ray.
                    pos1 = hits1[hits1.Length - 1].point;
                    position.y = Mathf.Min(pos1.y, position.y);
                    maxY = Mathf.Max(pos1.y, maxY);
                }
                if(hits2.Length > 0) {
                    pos2 = hits2[hits2.Length - 1].point;
                    position.y = Mathf.Min(pos2.y, position.y);
                    maxY = Mathf.Max(pos2.y, maxY);
                }
                // position.y keeps the lowest of the three near heights, and maxY the highest of
                // all heights seen.
                minY = position.y;
                if(hits3.Length > 0) {
                    minY = Mathf.Min(hits3[hits3.Length - 1].point.y, position.y);
                    maxY = Mathf.Max(hits3[hits3.Length - 1].point.y, maxY);
                }
                // Uneven ground is rejected. For example, heights of 1.0 and 3.0 differ by 2,
                // which is over 1.7, so nothing is emitted.
                if(Mathf.Abs(maxY - minY) > 1.7f) {
                    position = Vector2.zero;
                }
            }
                
            
            // A zero vector stands for no usable spot.
            if (position != Vector2.zero) {
                // A z below -31 lowers the particle by 6, a z from -31 up to -25 by 5, and
                // anything else by 3.5.
                if(followObject.position.z < -31) {
                    position.y -= 6;
                } else if (followObject.position.z < -25) {
                    position.y -= 5;
                }else {
                    position.y -= 3.5f;
                }

                
                particles.transform.localPosition = position;
                particles.Emit(1);
            }
            // A new countdown is drawn whether or not a particle was emitted.
            distance = Random.Range(minDist, maxDist);
        }
    }

    public void Pause() {
        paused = true;
    }

    public void Play() {
        paused = false;
    }
}
