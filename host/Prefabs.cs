/*
 * Makes blank prefabs with Engine.CreatePrefab and registers them under Resources paths: a coin
 * and its UI coin, three obstacles, a flying chest, a chunk per chunk name and per threat hashtag,
 * and one skeleton per character id. Register also builds the pooled list that BootScene hands to
 * the pool manager. It fills the Game chunk lists by loading those chunks back through
 * Resources.Load. It must therefore run before the boot scene is built and before the play scene
 * loads.
 */
using System.Collections.Generic;
using Spine;
using SweetMeat;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefabs the game instantiates: chunks for the terrain, the pooled objects on them and the
/// characters' skeletons. Art is blank: a chunk is a flat floor 20 units long.
/// </summary>
public static class Prefabs
{
    /// <summary>
    /// Null until Register runs; Pooled hands out this same list, not a copy.
    /// </summary>
    private static List<ObjectIntPair> pooled;

    public static void Register()
    {
        GameObject uiCoin = Part("ui-coin", null, typeof(RectTransform), typeof(CoinUIController));
        uiCoin.GetComponent<CoinUIController>().speed = 1500f;
        GameObject coin = Part("coin", null);
        // Layer 0 is Unity's Default layer, so the coin's trigger is not on the Obstacle layer.
        Trigger(coin, 0);
        coin.AddComponent<CoinController>().uiCoinPrefab = uiCoin;
        // Slots stand 0.5 above the floor; the runner's legs are at 0.8-1.1, its head at 1.9-2.35.
        GameObject spikes = Obstacle("spikes", 0f, 0.5f, true);
        GameObject trap = Obstacle("trap", 0f, 0.4f, false);
        // With slots at y 0.5, spikes span 0 to 1.0 and the trap 0.1 to 0.9, both reaching the
        // legs. The saw's centre at 0.5 + 1.62 = 2.12 gives 2.02 to 2.22, inside the head band.
        GameObject saw = Obstacle("saw", 1.62f, 0.1f, false);
        GameObject chest = Part("flying-chest", null);
        // The chest's trigger, also on layer 0, is handed to its controller's collider field.
        Wiring.Set(chest.AddComponent<FlyingChestController>(), "collider", Trigger(chest, 0));
        // Pool counts: 4 coins, 2 spikes, and one each of trap, saw and chest; each threat hazard
        // adds 2 more below.
        pooled = new List<ObjectIntPair> { new ObjectIntPair(coin, 4), new ObjectIntPair(spikes, 2), new ObjectIntPair(trap, 1), new ObjectIntPair(saw, 1), new ObjectIntPair(chest, 1) };

        string[] names = { "start-1", "easy-1", "easy-2", "medium-1", "medium-2", "hard-1", "hard-2", "rest-1", "billboard-1", "jump-tutorial", "long-jump-tutorial" };
        // Parallel to names: index 3, "medium-1", gets the trap, and "start-1" alone gets no slot.
        GameObject[] contents = { null, coin, coin, trap, spikes, saw, spikes, coin, spikes, spikes, spikes };
        for (int i = 0; i < names.Length; i++)
        {
            // The Chunks/ prefix is the path that Chunks and PlayScene's tutorial loads use, so
            // registration must come before those loads.
            Resources.Register("Chunks/" + names[i], Chunk(names[i], contents[i]));
        }
        // The lists the build ships with, as a Unity scene holds prefab references: the play scene
        // loads (and TerrainBuilder starts) before the title data that names them arrives.
        Game.initialChunks = Chunks("start-1");
        Game.easyChunks = Chunks("easy-1", "easy-2");
        Game.mediumChunks = Chunks("medium-1", "medium-2");
        Game.hardChunks = Chunks("hard-1", "hard-2");
        Game.restChunks = Chunks("rest-1");
        Game.billboardChunks = Chunks("billboard-1");
        // Each threat's chunk carries its own hazard: acid burns, the heavy ones kill, the rest hurt the part they hit.
        foreach (string hashtag in new string[] { "chickenstorm", "anvil", "acidrain", "minefield", "chainsaw", "beartrap", "knight" })
        {
            // Hazard triggers keep the collider's default offset and radius.
            GameObject hazard = Part(hashtag, null);
            Trigger(hazard, LayerMask.NameToLayer("Obstacle"));
            ObstacleController controller = hazard.AddComponent<ObstacleController>();
            controller.burns = hashtag == "acidrain";
            // Every hazard carries the acid burn type, but only acidrain has burns set.
            controller.burnType = BurnTypes.ACID;
            controller.kills = hashtag == "anvil" || hashtag == "minefield" || hashtag == "knight";
            pooled.Add(new ObjectIntPair(hazard, 2));
            Resources.Register("Chunks/" + hashtag + "-1", Chunk(hashtag + "-1", hazard));
            // For "anvil" this registers "Chunks/anvil-1" and sets threatChunks["anvil"]; the
            // dictionary is indexed, not created, here.
            Game.threatChunks[hashtag] = Chunks(hashtag + "-1");
        }

        foreach (string id in new string[] { "meatboy", "granny", "punk", "robot", "ninja" })
        {
            // For "punk" the path is "Characters/Spines/punk/punk_SkeletonData"; each id gets its
            // own skeleton instance.
            Resources.Register(string.Format("Characters/Spines/{0}/{0}_SkeletonData", id), Skeleton());
        }
    }

    public static List<ObjectIntPair> Pooled()
    {
        return pooled;
    }

    /// <summary>
    /// A flat floor from x 0 to 20 at y 0 (and its FloorMockup twin); with an object to place (a coin
    /// or an obstacle), a ChunkObject slot on it.
    /// </summary>
    private static GameObject Chunk(string name, GameObject objectToPlace)
    {
        GameObject chunk = Part(name, null);
        GameObject main = Part("Main", chunk);
        main.layer = LayerMask.NameToLayer("Floor");
        main.AddComponent<MeshRenderer>();
        main.AddComponent<Ferr2DT_PathTerrain>();
        // The collider is 20 by 1 with its centre at (10, -0.5), spanning x 0 to 20 and y -1 to 0,
        // so the floor tops out at y 0.
        Floor(main);
        // Floor returns the collider, so its gameObject is the Mockup part, which goes on the
        // FloorMockup layer.
        Floor(Part("Mockup", chunk)).gameObject.layer = LayerMask.NameToLayer("FloorMockup");
        GameObject parallax = Part("Parallax", chunk);
        parallax.AddComponent<Ferr2DT_PathTerrain>();
        Chunk component = chunk.AddComponent<Chunk>();
        component.parallaxLayer = parallax;
        component.mainLayers.Add(main);
        // The end point sits at the floor's far edge, x 20.
        component.endPoint = new Vector3(20f, 0f, 0f);
        if (objectToPlace != null)
        {
            GameObject slot = Part("Slot", main);
            // The slot sits 12 units along and 0.5 above the floor, under Main, and holds its
            // object paired with 1.
            slot.transform.localPosition = new Vector3(12f, 0.5f, 0f);
            slot.AddComponent<ChunkObject>().objects.Add(new ObjectIntPair(objectToPlace, 1));
        }
        return chunk;
    }

    private static List<GameObject> Chunks(params string[] names)
    {
        List<GameObject> chunks = new List<GameObject>();
        foreach (string name in names)
        {
            // Only names already registered can be loaded, which Register's order keeps true.
            chunks.Add(Resources.Load<GameObject>("Chunks/" + name));
        }
        return chunks;
    }

    /// <summary>
    /// A row of the Twitter feed.
    /// </summary>
    public static GameObject Tweet()
    {
        // The three children are assigned to the TweetFeed's fields by name, the same fields
        // PlayScene fills on the terrain's display.
        GameObject tweet = Part("tweet", null, typeof(RectTransform), typeof(TweetFeed));
        TweetFeed feed = tweet.GetComponent<TweetFeed>();
        Wiring.Set(feed, "profileImageObj", Part("profileImage", tweet, typeof(RectTransform), typeof(Image)));
        Wiring.Set(feed, "userNameObj", Part("userName", tweet, typeof(RectTransform), typeof(Text)));
        Wiring.Set(feed, "textObj", Part("text", tweet, typeof(RectTransform), typeof(Text)));
        return tweet;
    }

    private static GameObject Part(string name, GameObject parent, params System.Type[] components)
    {
        GameObject part = Engine.CreatePrefab(name);
        if (parent != null)
        {
            // SetParent with worldPositionStays false keeps the part's local position, which the
            // chunk and slot offsets rely on.
            part.transform.SetParent(parent.transform, false);
        }
        foreach (System.Type type in components)
        {
            part.AddComponent(type);
        }
        return part;
    }

    private static BoxCollider2D Floor(GameObject gameObject)
    {
        BoxCollider2D floor = gameObject.AddComponent<BoxCollider2D>();
        floor.size = new Vector2(20f, 1f);
        floor.offset = new Vector2(10f, -0.5f);
        return floor;
    }

    /// <summary>
    /// A hazard on the Obstacle layer: it takes the body parts it touches, or kills on touch.
    /// </summary>
    private static GameObject Obstacle(string name, float height, float radius, bool kills)
    {
        GameObject obstacle = Part(name, null);
        CircleCollider2D trigger = Trigger(obstacle, LayerMask.NameToLayer("Obstacle"));
        // The height lifts the circle above the object's origin; the reaches it gives are traced
        // in Register.
        trigger.offset = new Vector2(0f, height);
        trigger.radius = radius;
        obstacle.AddComponent<ObstacleController>().kills = kills;
        return obstacle;
    }

    private static CircleCollider2D Trigger(GameObject gameObject, int layer)
    {
        // The layer goes on the object itself, before its trigger collider is added.
        gameObject.layer = layer;
        CircleCollider2D trigger = gameObject.AddComponent<CircleCollider2D>();
        trigger.isTrigger = true;
        return trigger;
    }

    /// <summary>
    /// A stick figure with the bones, slots and bounding boxes the character code looks up.
    /// </summary>
    private static SkeletonDataAsset Skeleton()
    {
        SkeletonDataAsset asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        SkeletonData data = asset.GetSkeletonData(false);
        // Bones chain from hip up through the torso to the head, with the arms on torso_upper and
        // the legs on hip.
        data.AddBone("hip", "root", 0, 0.9f);
        data.AddBone("torso_lower", "hip", 0, 0.15f);
        data.AddBone("torso_mid", "torso_lower", 0, 0.15f);
        data.AddBone("torso_upper", "torso_mid", 0, 0.15f);
        data.AddBone("head_lower", "torso_upper", 0, 0.2f);
        data.AddBone("head_upper", "head_lower", 0, 0.15f);
        data.AddBone("l_arm_lower", "torso_upper", 0.15f, -0.1f);
        data.AddBone("r_arm_lower", "torso_upper", -0.15f, -0.1f);
        data.AddBone("l_leg_lower", "hip", 0.1f, -0.45f);
        data.AddBone("r_leg_lower", "hip", -0.1f, -0.45f);
        string[] parts = { "head_upper", "head_lower", "torso_upper", "torso_mid", "torso_lower", "l_arm", "r_arm", "l_leg", "r_leg" };
        foreach (string part in parts)
        {
            // Five-letter limb names map to their lower bone, so "l_arm" uses "l_arm_lower", while
            // "head_upper" and "torso_mid" keep their own names.
            string bone = part.Length == 5 ? part + "_lower" : part;
            // Each bb_ slot carries a "ragdoll" and a "hit" bounding box; "ragdoll" is the name
            // PlayScene gives the Ragdoll's boundsToAddName.
            data.AddSlot("bb_" + part, bone, new BoundingBoxAttachment("ragdoll"), new BoundingBoxAttachment("hit"));
            // Blood bones go on the six parts other than the two head parts and torso_mid; for
            // example, blood_l_leg sits on l_leg_lower.
            if (!part.StartsWith("head") && part != "torso_mid")
            {
                data.AddBone("blood_" + part, bone);
            }
        }
        foreach (string slot in ("torso_lower_bone torso_lower_cut l_leg_upper_bone l_leg_lower_bone_a l_leg_lower_bone_b l_leg_lower_cut l_leg_feet_bone r_leg_upper_bone r_leg_lower_bone_a r_leg_lower_bone_b r_leg_lower_cut r_leg_feet_bone torso_mid_bone torso_mid_cut torso_upper_bone torso_upper_heart head_lower_bone_b head_lower_cut head_lower_bone_a head_lower_brain head_upper_bone head_upper_cut l_arm_upper_bone l_arm_lower_bone l_arm_lower_cut r_arm_upper_bone r_arm_lower_bone r_arm_lower_cut head_lower_face_normal head_lower_face_oh head_lower_face_pain head_lower_face_death head_upper_skin head_lower_skin torso_mid_skin torso_lower_skin l_arm_lower_skin l_arm_upper_skin r_arm_lower_skin r_arm_upper_skin l_leg_lower_skin l_leg_upper_skin r_leg_lower_skin r_leg_upper_skin torso_upper_skin l_arm_upper_cut r_upper_arm_skin_cut l_leg_upper_cut r_leg_upper_skin_cut l_leg_feet_skin r_leg_feet_skin").Split(' '))
        {
            // These named slots all hang on root with no attachment.
            data.AddSlot(slot, "root");
        }
        // DoStep is raised 0.25 s into the running-l-leg animation.
        data.FindAnimation("running-l-leg").AddEvent(0.25f, "DoStep");
        return asset;
    }
}
