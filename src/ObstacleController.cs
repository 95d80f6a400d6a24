using System.Collections.Generic;
using UnityEngine;
using SweetMeat;

/// <summary>
/// A hazard on a chunk. A body part it touches loses strength, or burns, and a deadly obstacle
/// kills at once; a pit drops the runner straight down.
/// </summary>
public class ObstacleController : MonoBehaviour
{
    public int damage = 100;
    public bool burns;
    public BurnTypes burnType;
    public bool kills;
    public bool pit;
    public float trauma = 0.5f;
    public List<GameObject> skins = new List<GameObject>();

    public void Setup(string environment)
    {
        OrnamentController.ShowSkin(skins, environment);
    }

    public void Collide(CharacterController controller, int bodyPartIndex, Vector3 position, Collider2D other)
    {
        if (controller.IsDead || !controller.BodyPartsActive[bodyPartIndex])
        {
            return;
        }
        if (pit)
        {
            controller.FallIntoPit();
        }

        bool taken = burns ? controller.BurnBodyPartWith(bodyPartIndex, burnType) : controller.HurtBodyPart(bodyPartIndex, damage);
        if (kills)
        {
            taken = controller.Kill() || taken;
        }
        controller.AddTrauma(trauma);
        controller.PlayHit(position);
        if (!taken)
        {
            return;
        }

        // The last obstacle that took a part or a life is the one named as the killer.
        Transform chunk = transform.parent;
        while (chunk != null && chunk.GetComponent<Chunk>() == null)
        {
            chunk = chunk.parent;
        }
        Session.killerObstacle = name;
        Session.killerChunkName = chunk != null ? chunk.name : string.Empty;
    }
}
