/*
 * Sends hits on one body part's trigger collider to the obstacle it touched. Only objects on the
 * "Obstacle" or "Floor" layers count, and nothing happens while the character is immune.
 */
using UnityEngine;

using DG.Tweening;
using SweetMeat;

public class CollisionsDetector : MonoBehaviour
{
    public CharacterController controller;
    public int bodyPartIndex;
    private int obstaclesLayer;
    private int floorLayer;

    void Awake()
    {
        obstaclesLayer = LayerMask.NameToLayer("Obstacle");
        floorLayer = LayerMask.NameToLayer("Floor");
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        var layer = other.gameObject.layer;
        if (layer != obstaclesLayer && layer != floorLayer)
            return;

        if (controller.IsImmune)
            return;

        ObstacleController obstacle = other.GetComponent<ObstacleController>();

        if (obstacle != null)
        {
            // The obstacle gets this part's index, this object's position and the other collider,
            // and decides the effect itself.
            obstacle.Collide(controller, bodyPartIndex, transform.position, other);
        }
    }
}
