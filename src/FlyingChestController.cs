/*
 * A collectible chest that flies ahead of the character. Setup finds the object tagged Character
 * and stores the start position and speed. Until the chest is collected, FixedUpdate moves it
 * forward at the current speed, eases its height toward five units above the FloorMockup ground
 * and adds a sine bob. Meanwhile Update lowers the speed between two and five seconds after Setup.
 * On first trigger contact the chest flags the session, resets the stored threat count, disables
 * its collider and shrinks. After that, FixedUpdate eases it toward a point near the character.
 * Setup must run before Update, because Update reads the character controller.
 */
using SweetMeat;
using UnityEngine;
using DG.Tweening;
using WeltaTro;

public class FlyingChestController : MonoBehaviour {

    private CharacterController characterController;
    private Transform characterTransform;

    [SerializeField] private CircleCollider2D collider;

    private float initialSpeed;

    private float x, y, speed;
    float setupTime;
    bool collected;

    private void OnEnable() {
        collected = false;
        collider.enabled = true;
    }

    public void Setup(float x, float y, float initialSpeed) {
        GameObject character = GameObject.FindGameObjectWithTag("Character");
        if(character != null) {
            characterController = character.GetComponent<CharacterController>();
            characterTransform = character.transform;
        }
        this.x = x;
        this.y = y;
        speed = initialSpeed;
        this.initialSpeed = initialSpeed;
        setupTime = Time.time;
    }

    // Update is called once per frame
    void Update() {
        
        if (collected || characterController.IsDead) {
            return;
        }
        
        float currentTime = Time.time - setupTime;

        // The speed eases from full down to 60% over these three seconds. At 3.5 seconds the
        // fraction is 1.5 / 3 = 0.5. After five seconds the speed keeps its last value.
        if (currentTime >= 2 && currentTime <= 5) {
            currentTime -= 2;
            speed = Interpolation.Sine(initialSpeed, initialSpeed * 0.6f, currentTime / 3);
        }
    }

    private void FixedUpdate() {
        if (collected) {
            // Each fixed step closes a quarter of the x gap and a tenth of the y gap to a target
            // 0.5 units left of and 2.5 units above the character.
            x = (characterTransform.position.x - 0.5f) * 0.25f + x * 0.75f;
            y = (characterTransform.position.y + 2.5f) * 0.1f + y * 0.9f;
            transform.position = new Vector3(x, y + (Mathf.Sin(Time.fixedTime * 8) * 0.6f), 0);
        } else {
            //ground detection
            RaycastHit2D hit = Physics2D.Raycast(transform.position + new Vector3(0, 10), Vector2.down, 150, LayerMask.GetMask("FloorMockup"));
            if (hit) {
                // Each step moves 2% of the way toward the ground height plus 5. With no hit, y
                // keeps its value.
                y = y * 0.98f + (hit.point.y + 5) * 0.02f;
            }
            //update position
            if (!characterController.IsDead) {
                x += speed * Time.fixedDeltaTime;
            }
            // The uncollected bob swings 4 units at a rate of 4, compared with 0.6 units at a rate
            // of 8 once the chest is collected.
            transform.position = new Vector3(x, y + (Mathf.Sin(Time.fixedTime * 4) * 4), 0);
        }
    }

    public void OnTriggerEnter2D(Collider2D other) {
        if (collected) {
            return;
        }
        // Setting the count to zero makes FlyingChestManager's spawn chance start again from its
        // lowest value.
        Session.isChestCollected = true;
        PlayerPrefs.SetInt("threatsCount", 0);
        collected = true;
        collider.enabled = false;
        transform.DOScale(0.6f, 0.7f);
    }
}
