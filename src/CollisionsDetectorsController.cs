/*
 * Builds a kinematic trigger-collider GameObject for each bone that has a bounding box in one of
 * nine named slots. Each such object gets a CollisionsDetector that carries a body part index and
 * the character's CharacterController. After every skeleton world update, these proxies are moved
 * to follow their bones. Initialize can be called again, because it destroys the earlier proxies
 * first.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;

public class CollisionsDetectorsController : MonoBehaviour
{
	public int detectorsLayer;

	private SkeletonAnimation skeletonAnimation;

	private Skeleton skeleton;
	private Skin skin;
	private string ragdollBoundingBoxesName;

	private Dictionary<Bone, Transform> boneTable = new Dictionary<Bone, Transform>();

	private void Awake()
	{
		skeletonAnimation = GetComponent<SkeletonAnimation>();
	}

	/// <summary>
	/// Subscribes to UpdateWorld so the proxies follow their bones; before Initialize the table is
	/// empty and the handler does nothing.
	/// </summary>
	void OnEnable()
	{
		SkeletonAnimation skeletonAnimation = GetComponent<SkeletonAnimation>();
		skeletonAnimation.UpdateWorld += SkeletonAnimation_UpdateWorld;
	}

	void OnDisable()
	{
		SkeletonAnimation skeletonAnimation = GetComponent<SkeletonAnimation>();
		skeletonAnimation.UpdateWorld -= SkeletonAnimation_UpdateWorld;
	}

	public void Initialize()
	{
		foreach (KeyValuePair<Bone, Transform> t in boneTable)
		{
			Transform boneProxy = t.Value;
			// Destroy only takes effect at the end of the frame, so the table is cleared right
			// after to drop the old entries at once.
			Destroy(boneProxy.gameObject);
		}

		boneTable.Clear();

		skeleton = skeletonAnimation.skeleton;

		skin = skeleton.Skin;
		if (skin == null)
		{
			skin = skeleton.Data.DefaultSkin;
		}

		ragdollBoundingBoxesName = GetComponent<Ragdoll>().boundsToAddName;

		// Each part is the bodyPartIndex its detector reports. All nine slots must exist, or s.Bone
		// throws.
		CreateBoneProxies(skeleton.FindSlot("bb_head_upper"), Ragdoll.UPPER_HEAD);
		CreateBoneProxies(skeleton.FindSlot("bb_head_lower"), Ragdoll.LOWER_HEAD);
		CreateBoneProxies(skeleton.FindSlot("bb_torso_upper"), Ragdoll.UPPER_TORSO);
		CreateBoneProxies(skeleton.FindSlot("bb_torso_mid"), Ragdoll.MID_TORSO);
		CreateBoneProxies(skeleton.FindSlot("bb_torso_lower"), Ragdoll.LOWER_TORSO);
		CreateBoneProxies(skeleton.FindSlot("bb_l_arm"), Ragdoll.LEFT_ARM);
		CreateBoneProxies(skeleton.FindSlot("bb_r_arm"), Ragdoll.RIGHT_ARM);
		CreateBoneProxies(skeleton.FindSlot("bb_l_leg"), Ragdoll.LEFT_LEG);
		CreateBoneProxies(skeleton.FindSlot("bb_r_leg"), Ragdoll.RIGHT_LEG);
	}

	private void CreateBoneProxies(Slot s, int bodyPartIndex)
	{
		Bone bone = s.Bone;

		BoundingBoxAttachment boundingBox = GetBoundingBox(s, bone);
		if (boundingBox != null)
		{
			GameObject go = new GameObject(bone.Data.Name + " - Collisions detector");
			go.layer = detectorsLayer;
			Transform boneProxy = go.transform;
			// Add throws if two of the slots share one bone and both have a bounding box.
			boneTable.Add(bone, boneProxy);

			// Adds the bone's world offset to this object's position without applying the object's
			// rotation or scale: an object at (2, 0) with a bone at worldX 1, worldY 0.5 gives (3,
			// 0.5). The proxy keeps its own z.
			boneProxy.position = new Vector3(transform.position.x + bone.worldX, transform.position.y + bone.worldY, boneProxy.position.z);
			boneProxy.rotation = Quaternion.AngleAxis(transform.eulerAngles.z + bone.WorldRotationX, Vector3.forward);
			// Scale is set only here and not in SkeletonAnimation_UpdateWorld, so later changes to
			// bone scale are not followed.
			boneProxy.localScale = new Vector3(bone.WorldScaleX, bone.WorldScaleY, 0.0f);

			var rigidbody = go.AddComponent<Rigidbody2D>();
			rigidbody.isKinematic = true;
			AttachBoundingBoxCollider(bone, go, boundingBox);

			var detector = go.AddComponent<CollisionsDetector>();
			detector.bodyPartIndex = bodyPartIndex;
			detector.controller = GetComponent<CharacterController>();
		}
	}

	/// <summary>
	/// Returns the first bounding box in the skin for this slot whose name differs from the
	/// Ragdoll's boundsToAddName; a null result means no proxy is made for the slot.
	/// </summary>
	private BoundingBoxAttachment GetBoundingBox(Slot s, Bone b)
	{
		var boundingBoxes = new List<Attachment>();
		if (s.Bone == b)
		{
			skin.FindAttachmentsForSlot(skeleton.Slots.IndexOf(s), boundingBoxes);
			foreach (Attachment skinAttachment in boundingBoxes)
			{
				if (skinAttachment is BoundingBoxAttachment && !skinAttachment.Name.Equals(ragdollBoundingBoxesName))
				{
					return (BoundingBoxAttachment)skinAttachment;
				}
			}
		}

		return null;
	}

	private Collider2D AttachBoundingBoxCollider(Bone b, GameObject go, BoundingBoxAttachment boundingBox)
	{
		Collider2D c = SkeletonUtility.AddBoundingBoxAsComponent(boundingBox, go, false);
		// A trigger reports overlaps without pushing anything physically.
		c.isTrigger = true;

		return c;
	}

	private void SkeletonAnimation_UpdateWorld(ISkeletonAnimation skeletonRenderer)
	{
		foreach (KeyValuePair<Bone, Transform> t in boneTable)
		{
			Bone bone = t.Key;
			Transform boneProxy = t.Value;

			// A destroyed proxy compares equal to null, and returning here stops the updates for
			// all remaining entries in this pass.
			if (boneProxy == null)
			{
				return;
			}

			boneProxy.position = new Vector3(transform.position.x + bone.worldX, transform.position.y + bone.worldY, boneProxy.position.z);
			// Adds the object's z angle to the bone's world rotation: 30 plus 45 gives 75 degrees
			// about z.
			boneProxy.rotation = Quaternion.AngleAxis(transform.eulerAngles.z + bone.WorldRotationX, Vector3.forward);
		}
	}
}
