/*
 * Builds a 2D physics ragdoll for a Spine skeleton and applies dismemberment and burn damage to
 * it. Initialize creates one Rigidbody2D proxy per bone from the starting bone down, adds polygon
 * colliders from matching bounding-box attachments, and hinges each proxy to its parent proxy.
 * While a bone stays attached, FixedUpdate moves its proxy to the animated pose and records the
 * implied velocity. ReleaseBone frees a bone and its descendants, gives them that velocity, and
 * the UpdateWorld callback then writes their simulated poses back into the bones. Damage methods
 * show or hide slot attachments from a snapshot taken at setup, and report lost or burning parts
 * to the CharacterController.
 */
using System;
using System.Collections.Generic;
using SweetMeat;
using Spine.Unity;
using Spine;
using UnityEngine;




/// <summary>
/// Expects a CharacterController and a SkeletonAnimation on the same GameObject, since Awake and
/// OnEnable use both without null checks. Initialize must run before any damage, face or Kill call,
/// because those use the bone table and attachment snapshot it fills.
/// </summary>
public class Ragdoll : MonoBehaviour {
  /// <summary>
  /// Mirrors the BodyParts indices, so the ids passed to the controller and stored in
  /// bodyPartsToHurtOverTime match.
  /// </summary>
  public const int UPPER_HEAD = BodyParts.UPPER_HEAD;
  public const int LOWER_HEAD = BodyParts.LOWER_HEAD;
  public const int UPPER_TORSO = BodyParts.UPPER_TORSO;
  public const int MID_TORSO = BodyParts.MID_TORSO;
  public const int LOWER_TORSO = BodyParts.LOWER_TORSO;
  public const int LEFT_ARM = BodyParts.LEFT_ARM;
  public const int RIGHT_ARM = BodyParts.RIGHT_ARM;
  public const int LEFT_LEG = BodyParts.LEFT_LEG;
  public const int RIGHT_LEG = BodyParts.RIGHT_LEG;
  [Header("Hierarchy")]
  [SpineBone]
  public string startingBoneName = string.Empty;
  /// <summary>
  /// Only a BoundingBoxAttachment with exactly this name becomes a collider; a bone without one
  /// still gets a rigidbody but no collider.
  /// </summary>
  public string boundsToAddName = string.Empty; 
  [SerializeField] private CameraSetter cameraSetter;
  [SerializeField] private ShadowController shadowController;
  [SerializeField] private FollowObject recordCameraFollow;

  [Header("Physics")]
  public float density = 150f;
  public float angularDrag = 3f;
  [Range(0.01f, 1f)] [Tooltip("If your ragdoll seems unstable or uneffected by limits, try lowering this value.")]
  public float massFalloffFactor = 0.4f;
  public PhysicsMaterial2D fleshMaterial;
  /// <summary>
  /// Proxies start on ragdollLayer and ReleaseBone moves them to freeRagdollLayer.
  /// </summary>
  [Tooltip("The layer assigned to all bodies.")] public int ragdollLayer = 0;
  [Tooltip("The layer assigned to all free bodies.")] public int freeRagdollLayer = 0;

  [Header("Bones rotation")]
  public float defaultBonesRotation;
  /// <summary>
  /// Inspector-editable bone name with a (min, max) pair. Initialize turns it into bonesRotation
  /// keyed by Bone, where a repeated name makes Dictionary.Add throw.
  /// </summary>
  public List<StringFloatFloatPairPair> bonesRotationList = new List<StringFloatFloatPairPair>();
  public Dictionary<Bone,Pair<float,float>> bonesRotation;

  /// <summary>
  /// Ids of burning body parts. Burn methods add without checking, so an id can appear more than
  /// once, and FixedUpdate rolls for each entry on its own.
  /// </summary>
  private List<int> bodyPartsToHurtOverTime = new List<int>();

  private CharacterController controller;

  // Runtime
  private SkeletonAnimation skeletonAnimation;
  private Skeleton skeleton;
  /// <summary>
  /// Maps each bone from startingBone down to its proxy transform; looking up a bone outside that
  /// subtree throws KeyNotFoundException.
  /// </summary>
  private Dictionary<Bone, Transform> boneTable = new Dictionary<Bone, Transform>();
  private Bone startingBone;
  private List<Bone> ragdollBones = new List<Bone>();
  /// <summary>
  /// Bones detached from animation: physics drives their proxies, and SkeletonAnimation_UpdateWorld
  /// copies those poses back into the bones.
  /// </summary>
  private List<Bone> freeBones = new List<Bone>();
  private Transform headTransform;
  /// <summary>
  /// Each slot's attachment as it was before InitialStateSetup hid the gore slots; every restore in
  /// the damage and face methods reads from here.
  /// </summary>
  private Dictionary<Slot, Attachment> attachmentsBySlots;
  /// <summary>
  /// Static scratch transform shared by all instances, used only to convert proxy poses into a
  /// control transform's local space.
  /// </summary>
  private static Transform helper;
  /// <summary>
  /// Last kinematic velocity of each attached body. ReleaseBone reads it with the indexer, so a
  /// FixedUpdate must have run since Initialize before any release.
  /// </summary>
  private Dictionary<Rigidbody2D, Vector2> bodiesVelocity = new Dictionary<Rigidbody2D, Vector2>();
  private bool dead, deadlyInjured, hurt;
  /// <summary>
  /// Seconds since deadlyInjured was set; Update compares it against 3.
  /// </summary>
  private float accumToDie;

  void Awake() {
    controller = GetComponent<CharacterController>();
    skeletonAnimation = GetComponent<SkeletonAnimation>();
  }

  /// <summary>
  /// Subscribing here lets free bones be written back each time the animation updates world
  /// transforms; OnDisable removes the handler again.
  /// </summary>
  void OnEnable() {
    skeletonAnimation.UpdateWorld += SkeletonAnimation_UpdateWorld;
  }

  void OnDisable() {
    skeletonAnimation.UpdateWorld -= SkeletonAnimation_UpdateWorld;
  }

  /// <summary>
  /// Resets damage state and rebuilds the proxies from the skeleton's current world pose. Old
  /// proxies are destroyed first, so repeated calls do not stack bodies. Proxies must exist before
  /// CreateJoints, which needs both bodies of each hinge.
  /// </summary>
  public void Initialize() {
    deadlyInjured = false;
    dead = false;
    accumToDie = 0f;
    freeBones.Clear();
    bodyPartsToHurtOverTime.Clear();
    bodiesVelocity.Clear();
    hurt = false;

    // Clear state
    foreach(var pair in boneTable) {
      Transform t = pair.Value;
      Destroy(t.gameObject);
    }
    boneTable.Clear();

    // Bone world values are read as they stand here, so the skeleton's world transforms should
    // already reflect the pose the ragdoll starts from.
    skeleton = skeletonAnimation.skeleton;
    startingBone = skeleton.FindBone(startingBoneName);
    bonesRotation = new Dictionary<Bone, Pair<float,float>>();
    for(int i = 0, iMax = bonesRotationList.Count; i < iMax; ++i) {
      string boneName = bonesRotationList[i].first;
      Bone bone = skeleton.FindBone(boneName);
      float min = bonesRotationList[i].second.first;
      float max = bonesRotationList[i].second.second;
      bonesRotation.Add(bone, new Pair<float, float>(min, max));
    }

    RecursivelyCreateBoneProxies(startingBone);
    CreateJoints();

    // "head_lower" must lie under startingBone, or this lookup throws.
    headTransform = boneTable[skeleton.FindBone("head_lower")];

    // Because helper is static, only the first instance to initialize creates it.
    if(helper == null) {
      helper = new GameObject("Helper").transform;
      helper.hideFlags = HideFlags.HideInHierarchy;
    }

    InitialStateSetup();
    // The camera follows the character root until Kill switches it to the head proxy.
    cameraSetter.followObject = transform;
    shadowController.followedCollider = GetComponent<CircleCollider2D>();
    recordCameraFollow.target = headTransform;
  }

  /// <summary>
  /// After a lower-torso loss, death comes once accumToDie passes 3 seconds, which is about 181
  /// frames at 60 fps. From then on controller.Kill runs on every Update, not just once.
  /// </summary>
  void Update() {
    if(deadlyInjured && !dead) {
      accumToDie += Time.deltaTime;
      if(accumToDie > 3.0) {
        (SweetMeat.Scenes.CurrentController as PlaySceneController).HideCriticalVignette();
        dead = true;
      }
    }
    if(dead) {
      controller.Kill();
    }
  }

  /// <summary>
  /// Walks the bone tree depth-first, adding each parent to boneTable before its children. The
  /// proxy sits at the root position plus the bone's world offset, and its rotation is root z plus
  /// bone world rotation. Its z scale is 0. useAutoMass makes the mass come from collider area
  /// times density until CreateJoints overrides it for jointed bones.
  /// </summary>
  private void RecursivelyCreateBoneProxies(Bone b) {
    Skin skin = skeleton.Skin;
    if(skin == null)
      skin = skeleton.Data.DefaultSkin;

    GameObject go = new GameObject(b.Data.Name + " - Ragdoll");
    go.layer = ragdollLayer;
    Transform t = go.transform;
    boneTable.Add(b, t);

    t.position = new Vector3(transform.position.x + b.worldX, transform.position.y + b.worldY, t.position.z);
    t.rotation = Quaternion.AngleAxis(transform.eulerAngles.z + b.WorldRotationX, Vector3.forward);
    t.localScale = new Vector3(b.WorldScaleX, b.WorldScaleY, 0);

    Rigidbody2D rb = go.AddComponent<Rigidbody2D>();
    rb.useAutoMass = true;

    BoundingBoxAttachment ragdollBoundingBox = GetRagdollBoundingBox(skin, b);
    if(ragdollBoundingBox != null) {
      AttachBoundingBoxRagdollCollider(b, go, ragdollBoundingBox);
    }

    // Recursion
    foreach(Bone bb in b.Children) {
      RecursivelyCreateBoneProxies(bb);
    }
  }


  /// <summary>
  /// Checks every slot attached to bone b, collects that slot's attachments from the skin, and
  /// returns the first bounding box named boundsToAddName. If none matches, it returns null.
  /// </summary>
  private BoundingBoxAttachment GetRagdollBoundingBox(Skin skin, Bone b) {
    List<Attachment> attachments = new List<Attachment>();


    foreach(Slot s in skeleton.Slots) {
      if(s.Bone == b) {
        skin.FindAttachmentsForSlot(skeleton.Slots.IndexOf(s), attachments);
        foreach(Attachment a in attachments) {
          if(a is BoundingBoxAttachment && a.Name.Equals(boundsToAddName))
            return (BoundingBoxAttachment) a;
        }
      }
    }
    return null;
  }

  /// <summary>
  /// Builds a PolygonCollider2D from the bounding box on the proxy. Its density drives the auto
  /// mass set in RecursivelyCreateBoneProxies.
  /// </summary>
  private Collider2D AttachBoundingBoxRagdollCollider(Bone b, GameObject go, BoundingBoxAttachment ragdollBoundingBox) {
    PolygonCollider2D bc = SkeletonUtility.AddBoundingBoxAsComponent(ragdollBoundingBox, go, false);

    bool flipX = false;
    bool flipY = false;

    if(flipX || flipY) {
      var points = bc.points;
      for(int i = 0; i < points.Length; i++) {
        if(flipX)
          points[i].x *= -1;
        if(flipY)
          points[i].y *= -1;
      }
      bc.points = points;
    }

    bc.density = density;
    bc.sharedMaterial = fleshMaterial;
    return bc;
  }

  /// <summary>
  /// Hinges every proxy except the starting bone's to its parent's proxy. The parent is always in
  /// boneTable, because the table holds the starting bone and all its descendants. enableCollision
  /// is off so hinged neighbours do not push each other apart.
  /// </summary>
  void CreateJoints() {
    foreach(var pair in boneTable) {
      Bone bone = pair.Key;

      if(bone == startingBone)
        continue;

      Transform t = pair.Value;
      Bone parentBone = bone.Parent;
      Transform parentTransform = boneTable[parentBone];
      Rigidbody2D parentBody = parentTransform.GetComponent<Rigidbody2D>();
      if(parentBody != null) {
        var joint = t.gameObject.AddComponent<HingeJoint2D>();
        joint.autoConfigureConnectedAnchor = false;
        joint.connectedBody = parentBody;

        // The connected anchor is the child's origin in the parent's local space, so the hinge
        // pivots at the child bone's origin, where the joint's own anchor stays.
        Vector3 connectedAnchorPos = parentTransform.InverseTransformPoint(t.position);
        connectedAnchorPos.x *= 1f;

        joint.connectedAnchor = connectedAnchorPos;
        joint.GetComponent<Rigidbody2D>().useAutoMass = false;
        joint.GetComponent<Rigidbody2D>().mass = joint.connectedBody.mass * massFalloffFactor;

        JointAngleLimits2D limits = new JointAngleLimits2D();
        // Example: with defaultBonesRotation 30, a bone in ragdollBones gets -30..30, any other
        // bone is locked at 0..0, and an entry in bonesRotation replaces either.
        float min =  ragdollBones.Contains(bone) ? -defaultBonesRotation : 0f;
        float max =  ragdollBones.Contains(bone) ? defaultBonesRotation : 0f;
        if(bonesRotation.ContainsKey(bone)) {
          var minMax = bonesRotation[bone];
          min = minMax.first;
          max = minMax.second;
        }

        limits.min = min;
        limits.max = max;
        joint.limits = limits;


        // A range of 360 degrees or more, such as -180..180, turns limits off so the hinge spins
        // freely.
        if(Mathf.Abs(limits.max - limits.min) >= 360f)
          joint.useLimits = false;
        else
          joint.useLimits = true;
        joint.enableCollision = false;
      }
    }
  }

  /// <summary>
  /// Snapshots every slot's attachment before hiding anything, so later restores get the originals.
  /// It then hides the bone, cut, organ and face slots, and SetRunFace shows a single face. Each
  /// named slot must exist, or the assignment throws.
  /// </summary>
  void InitialStateSetup() {
    attachmentsBySlots = new Dictionary<Slot, Attachment>();
    foreach(Slot s in skeleton.Slots) {
      attachmentsBySlots.Add(s, s.Attachment);
    }

    skeleton.FindSlot("torso_lower_bone").Attachment = null;
    skeleton.FindSlot("torso_lower_cut").Attachment = null;

    skeleton.FindSlot("l_leg_upper_bone").Attachment = null;
    skeleton.FindSlot("l_leg_lower_bone_a").Attachment = null;
    skeleton.FindSlot("l_leg_lower_bone_b").Attachment = null;
    skeleton.FindSlot("l_leg_lower_cut").Attachment = null;
    skeleton.FindSlot("l_leg_feet_bone").Attachment = null;

    skeleton.FindSlot("r_leg_upper_bone").Attachment = null;
    skeleton.FindSlot("r_leg_lower_bone_a").Attachment = null;
    skeleton.FindSlot("r_leg_lower_bone_b").Attachment = null;
    skeleton.FindSlot("r_leg_lower_cut").Attachment = null;
    skeleton.FindSlot("r_leg_feet_bone").Attachment = null;

    skeleton.FindSlot("torso_mid_bone").Attachment = null;
    skeleton.FindSlot("torso_mid_cut").Attachment = null;

    skeleton.FindSlot("torso_upper_bone").Attachment = null;
    skeleton.FindSlot("torso_upper_heart").Attachment = null;

    skeleton.FindSlot("head_lower_bone_b").Attachment = null;
    skeleton.FindSlot("head_lower_cut").Attachment = null;
    skeleton.FindSlot("head_lower_bone_a").Attachment = null;
    skeleton.FindSlot("head_lower_brain").Attachment = null;

    skeleton.FindSlot("head_upper_bone").Attachment = null;
    skeleton.FindSlot("head_upper_cut").Attachment = null;

    skeleton.FindSlot("l_arm_upper_bone").Attachment = null;
    skeleton.FindSlot("l_arm_lower_bone").Attachment = null;
    skeleton.FindSlot("l_arm_lower_cut").Attachment = null;

    skeleton.FindSlot("r_arm_upper_bone").Attachment = null;
    skeleton.FindSlot("r_arm_lower_bone").Attachment = null;
    skeleton.FindSlot("r_arm_lower_cut").Attachment = null;

    skeleton.FindSlot("head_lower_face_normal").Attachment = null;
    skeleton.FindSlot("head_lower_face_oh").Attachment = null;
    skeleton.FindSlot("head_lower_face_pain").Attachment = null;
    skeleton.FindSlot("head_lower_face_death").Attachment = null;
    SetRunFace();
  }

  /// <summary>
  /// Losing a part follows one pattern: if the part's skin is still shown, meaning it is unburned,
  /// reveal the cut and organ art; then deactivate the parts at the controller and release the
  /// bone. This loss is not fatal.
  /// </summary>
  public void LoseUpperHead()
  {
  if(skeleton.FindSlot("head_upper_skin").Attachment != null)
  {
      Slot s = skeleton.FindSlot("head_upper_cut");
      s.Attachment = attachmentsBySlots[s];
      s = skeleton.FindSlot("head_lower_brain");
      s.Attachment = attachmentsBySlots[s];
  }
    controller.DeactivateBodyPart(UPPER_HEAD);
    ReleaseBone("head_upper");
    hurt = true;
  }

  /// <summary>
  /// Kills at once and deactivates both head parts, since the upper head is carried off with the
  /// lower.
  /// </summary>
  public void LoseLowerHead() 
  {
  dead = true;
  if(skeleton.FindSlot("head_lower_skin").Attachment != null)
  {
      Slot s = skeleton.FindSlot("head_lower_cut");
      s.Attachment = attachmentsBySlots[s];
  }
    controller.DeactivateBodyPart(UPPER_HEAD);
    controller.DeactivateBodyPart(LOWER_HEAD);
    ReleaseBone("head_lower");
    hurt = true;
  }

  /// <summary>
  /// Fatal. The cut reveal depends on torso_mid_skin, and the head, upper torso and both arms are
  /// deactivated together with the released upper torso.
  /// </summary>
  public void LoseUpperTorso()
  {
  dead = true;
  if(skeleton.FindSlot("torso_mid_skin").Attachment != null)
  {
      Slot s = skeleton.FindSlot("torso_mid_cut");
      s.Attachment = attachmentsBySlots[s];
      s = skeleton.FindSlot("torso_upper_heart");
      s.Attachment = attachmentsBySlots[s];
  }
    controller.DeactivateBodyPart(UPPER_HEAD);
    controller.DeactivateBodyPart(LOWER_HEAD);
    controller.DeactivateBodyPart(UPPER_TORSO);
    controller.DeactivateBodyPart(LEFT_ARM);
    controller.DeactivateBodyPart(RIGHT_ARM);
    ReleaseBone("torso_upper");
    hurt = true;
  }

  /// <summary>
  /// Fatal. Deactivates the mid torso and everything below it, and shows the lower-torso cut.
  /// </summary>
  public void LoseMidTorso()
  {
  dead = true;
  if(skeleton.FindSlot("torso_mid_skin").Attachment != null)
  {
      Slot s = skeleton.FindSlot("torso_lower_cut");
      s.Attachment = attachmentsBySlots[s];
  }
    controller.DeactivateBodyPart(MID_TORSO);
    controller.DeactivateBodyPart(LOWER_TORSO);
    controller.DeactivateBodyPart(LEFT_LEG);
    controller.DeactivateBodyPart(RIGHT_LEG);
    ReleaseBone("torso_mid");
    hurt = true;
  }

  /// <summary>
  /// Not fatal at once: deadlyInjured starts Update's 3-second countdown, and the vignette shown
  /// here is hidden when that countdown ends.
  /// </summary>
  public void LoseLowerTorso() 
  {
    deadlyInjured = true;
    (SweetMeat.Scenes.CurrentController as PlaySceneController).ShowCriticalVignette();
  if(skeleton.FindSlot("torso_lower_skin").Attachment != null)
  {
      Slot s = skeleton.FindSlot("torso_lower_cut");
      s.Attachment = attachmentsBySlots[s];
  }
    controller.DeactivateBodyPart(LOWER_TORSO);
    controller.DeactivateBodyPart(LEFT_LEG);
    controller.DeactivateBodyPart(RIGHT_LEG);
    ReleaseBone("torso_lower");
    hurt = true;
  }

  /// <summary>
  /// Clearing bb_l_arm also makes later BurnLeftArm calls return early, so a lost arm is not set
  /// burning.
  /// </summary>
  public void LoseLeftArm() 
  {
  if(skeleton.FindSlot("l_arm_lower_skin").Attachment != null)
  {
      Slot s = skeleton.FindSlot("l_arm_lower_cut");
      s.Attachment = attachmentsBySlots[s];
      skeleton.FindSlot("l_arm_upper_skin").Attachment = null;
  }
    controller.DeactivateBodyPart(LEFT_ARM);
    skeleton.FindSlot("bb_l_arm").Attachment = null;
    ReleaseBone("l_arm_lower");
    hurt = true;
  }

  public void LoseRightArm() 
  {
  if(skeleton.FindSlot("r_arm_lower_skin").Attachment != null)
  {
      Slot s = skeleton.FindSlot("r_arm_lower_cut");
      s.Attachment = attachmentsBySlots[s];
      skeleton.FindSlot("r_arm_upper_skin").Attachment = null;
  }
    controller.DeactivateBodyPart(RIGHT_ARM);
    skeleton.FindSlot("bb_r_arm").Attachment = null;
    ReleaseBone("r_arm_lower");
    hurt = true;
  }

  /// <summary>
  /// Replaces all hip body constraints with FreezePositionX alone, which drops any other constraint
  /// flags set before.
  /// </summary>
  public void ClearHipXVelocity() 
  {
    boneTable[skeleton.FindBone("hip")].GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezePositionX;
  }
  /// <summary>
  /// Same pattern as the arm: clearing bb_l_leg stops BurnLeftLeg from marking the lost leg as
  /// burning.
  /// </summary>
  public void LoseLeftLeg() 
  {
  if(skeleton.FindSlot("l_leg_lower_skin").Attachment != null)
  {
      Slot s = skeleton.FindSlot("l_leg_lower_cut");
      s.Attachment = attachmentsBySlots[s];
      skeleton.FindSlot("l_leg_upper_skin").Attachment = null;
  }
    controller.DeactivateBodyPart(LEFT_LEG);
    skeleton.FindSlot("bb_l_leg").Attachment = null;
    ReleaseBone("l_leg_lower");
    hurt = true;
  }

  public void LoseRightLeg() 
  {
  if(skeleton.FindSlot("r_leg_lower_skin").Attachment != null)
  {
      Slot s = skeleton.FindSlot("r_leg_lower_cut");
      s.Attachment = attachmentsBySlots[s];
      skeleton.FindSlot("r_leg_upper_skin").Attachment = null;
    }
    controller.DeactivateBodyPart(RIGHT_LEG);
    skeleton.FindSlot("bb_r_leg").Attachment = null;
    ReleaseBone("r_leg_lower");
    hurt = true;
  }

  /// <summary>
  /// Shows skull bones and hides the head skin and all faces except the death face. The upper skull
  /// shows only while the brain slot is hidden, that is, while the upper head is still joined.
  /// Hiding head_upper_skin makes a later LoseUpperHead skip its cut reveal.
  /// </summary>
  public void BurnUpperHead() 
  {
    if(skeleton.FindSlot("head_lower_brain").Attachment == null)
    {
      Slot s = skeleton.FindSlot("head_upper_bone");
      s.Attachment = attachmentsBySlots[s];
    }
    Slot s2 = skeleton.FindSlot("head_lower_bone_a");
    s2.Attachment = attachmentsBySlots[s2];
    s2 = skeleton.FindSlot("head_lower_bone_b");
    s2.Attachment = attachmentsBySlots[s2];

    skeleton.FindSlot("head_upper_skin").Attachment = null;
    skeleton.FindSlot("head_lower_skin").Attachment = null;
    skeleton.FindSlot("head_lower_face_normal").Attachment = null;
    skeleton.FindSlot("head_lower_face_oh").Attachment = null;
    skeleton.FindSlot("head_lower_face_pain").Attachment = null;
    bodyPartsToHurtOverTime.Add(UPPER_HEAD);
    hurt = true;
  }

  /// <summary>
  /// Adds both head ids, so the upper and lower head burn as separate entries.
  /// </summary>
  public void BurnLowerHead()
  {
    BurnUpperHead();
    bodyPartsToHurtOverTime.Add(LOWER_HEAD);
    hurt = true;
  }

  /// <summary>
  /// Cascades to the lower torso (and through it both legs) and both arms, then shows the upper
  /// skeleton. LOWER_TORSO and limb ids are added by the cascaded calls.
  /// </summary>
  public void BurnUpperTorso() 
  {
    BurnLowerTorso();
    BurnLeftArm();
    BurnRightArm();
    Slot s = skeleton.FindSlot("torso_upper_bone");
    s.Attachment = attachmentsBySlots[s];
    s = skeleton.FindSlot("l_arm_upper_bone");
    s.Attachment = attachmentsBySlots[s];
    s = skeleton.FindSlot("r_arm_upper_bone");
    s.Attachment = attachmentsBySlots[s];
      s = skeleton.FindSlot("head_lower_cut");
      s.Attachment = attachmentsBySlots[s];


    skeleton.FindSlot("torso_upper_skin").Attachment = null;
    skeleton.FindSlot("l_arm_upper_cut").Attachment = null;
    skeleton.FindSlot("r_upper_arm_skin_cut").Attachment = null;
    bodyPartsToHurtOverTime.Add(UPPER_TORSO);
    hurt = true;
  }

  public void BurnMidTorso() 
  {
    BurnLowerTorso();
    bodyPartsToHurtOverTime.Add(MID_TORSO);
    hurt = true;
  }

  /// <summary>
  /// Burns both legs first. The leg and pelvis bones show only while bb_torso_lower has an
  /// attachment, but LOWER_TORSO is added in every case.
  /// </summary>
  public void BurnLowerTorso() 
  {
    BurnLeftLeg();
    BurnRightLeg();
    if(skeleton.FindSlot("bb_torso_lower").Attachment != null)
    {
      Slot s = skeleton.FindSlot("l_leg_lower_bone_a");
      s.Attachment = attachmentsBySlots[s];
      s = skeleton.FindSlot("r_leg_lower_bone_a");
      s.Attachment = attachmentsBySlots[s];
      s = skeleton.FindSlot("l_leg_upper_bone");
      s.Attachment = attachmentsBySlots[s];
      s = skeleton.FindSlot("r_leg_upper_bone");
      s.Attachment = attachmentsBySlots[s];
      s = skeleton.FindSlot("torso_lower_bone");
      s.Attachment = attachmentsBySlots[s];
    }
    Slot s2 = skeleton.FindSlot("torso_mid_bone");
    s2.Attachment = attachmentsBySlots[s2];
    s2 = skeleton.FindSlot("torso_upper_heart");
    s2.Attachment = attachmentsBySlots[s2];
    skeleton.FindSlot("l_leg_upper_skin").Attachment = null;
    skeleton.FindSlot("r_leg_upper_skin").Attachment = null;
    skeleton.FindSlot("l_leg_upper_cut").Attachment = null;
    skeleton.FindSlot("r_leg_upper_skin_cut").Attachment = null;
    skeleton.FindSlot("torso_lower_skin").Attachment = null;
    skeleton.FindSlot("torso_mid_skin").Attachment = null;
    bodyPartsToHurtOverTime.Add(LOWER_TORSO);
    hurt = true;
  }

  /// <summary>
  /// Returns early when the arm's bounding box slot is empty, as LoseLeftArm leaves it; otherwise
  /// each call adds another LEFT_ARM entry.
  /// </summary>
  public void BurnLeftArm() 
  {
    if(skeleton.FindSlot("bb_l_arm").Attachment == null)
      return;
    Slot s = skeleton.FindSlot("l_arm_lower_bone");
    s.Attachment = attachmentsBySlots[s];
    skeleton.FindSlot("l_arm_lower_skin").Attachment = null;
    skeleton.FindSlot("l_arm_upper_skin").Attachment = null;
    bodyPartsToHurtOverTime.Add(LEFT_ARM);
    hurt = true;
  }

  public void BurnRightArm() 
  {
    if(skeleton.FindSlot("bb_r_arm").Attachment == null)
      return;
    Slot s = skeleton.FindSlot("r_arm_lower_bone");
    s.Attachment = attachmentsBySlots[s];
    skeleton.FindSlot("r_arm_lower_skin").Attachment = null;
    skeleton.FindSlot("r_arm_upper_skin").Attachment = null;
    bodyPartsToHurtOverTime.Add(RIGHT_ARM);
    hurt = true;
  }

  /// <summary>
  /// Same guard as the arms: bb_l_leg is cleared by LoseLeftLeg.
  /// </summary>
  public void BurnLeftLeg() 
  {
    if(skeleton.FindSlot("bb_l_leg").Attachment == null)
      return;
    Slot s = skeleton.FindSlot("l_leg_feet_bone");
    s.Attachment = attachmentsBySlots[s];
    s = skeleton.FindSlot("l_leg_lower_bone_b");
    s.Attachment = attachmentsBySlots[s];
    skeleton.FindSlot("l_leg_feet_skin").Attachment = null;
    skeleton.FindSlot("l_leg_lower_skin").Attachment = null;
    skeleton.FindSlot("l_leg_upper_skin").Attachment = null;
    bodyPartsToHurtOverTime.Add(LEFT_LEG);
    hurt = true;
  }

  public void BurnRightLeg() 
  {
    if(skeleton.FindSlot("bb_r_leg").Attachment == null)
      return;
    Slot s = skeleton.FindSlot("r_leg_feet_bone");
    s.Attachment = attachmentsBySlots[s];
    s = skeleton.FindSlot("r_leg_lower_bone_a");
    s.Attachment = attachmentsBySlots[s];
    s = skeleton.FindSlot("r_leg_lower_bone_b");
    s.Attachment = attachmentsBySlots[s];
    skeleton.FindSlot("r_leg_feet_skin").Attachment = null;
    skeleton.FindSlot("r_leg_lower_skin").Attachment = null;
    skeleton.FindSlot("r_leg_upper_skin").Attachment = null;
    bodyPartsToHurtOverTime.Add(RIGHT_LEG);
    hurt = true;
  }

  /// <summary>
  /// Each face method shows one face from the snapshot and hides the other three, so at most one
  /// face slot holds an attachment.
  /// </summary>
  private void NormalFace() {
    Slot s = skeleton.FindSlot("head_lower_face_normal");
    s.Attachment = attachmentsBySlots[s];
    skeleton.FindSlot("head_lower_face_pain").Attachment = null;
    skeleton.FindSlot("head_lower_face_oh").Attachment = null;
    skeleton.FindSlot("head_lower_face_death").Attachment = null;
  }

  private void PainFace() {
    Slot s = skeleton.FindSlot("head_lower_face_pain");
    s.Attachment = attachmentsBySlots[s];
    skeleton.FindSlot("head_lower_face_normal").Attachment = null;
    skeleton.FindSlot("head_lower_face_oh").Attachment = null;
    skeleton.FindSlot("head_lower_face_death").Attachment = null;
  }

  private void OhFace() {
    Slot s = skeleton.FindSlot("head_lower_face_oh");
    s.Attachment = attachmentsBySlots[s];
    skeleton.FindSlot("head_lower_face_normal").Attachment = null;
    skeleton.FindSlot("head_lower_face_pain").Attachment = null;
    skeleton.FindSlot("head_lower_face_death").Attachment = null;
  }

  private void DeathFace() {
    Slot s = skeleton.FindSlot("head_lower_face_death");
    s.Attachment = attachmentsBySlots[s];
    skeleton.FindSlot("head_lower_face_normal").Attachment = null;
    skeleton.FindSlot("head_lower_face_pain").Attachment = null;
    skeleton.FindSlot("head_lower_face_oh").Attachment = null;
  }

  /// <summary>
  /// Leaves the face unchanged once the controller reports death, so the death face set by Kill
  /// stays; hurt picks the pain face over the normal one.
  /// </summary>
  public void SetRunFace() {
    if(controller.IsDead)
      return;
    if(hurt)
      PainFace();
    else
      NormalFace();
  }

  public void SetOhFace() {
    if(controller.IsDead)
      return;
      OhFace();
  }

  /// <summary>
  /// Releasing the hip frees it and every attached bone listed after it that descends from it. The
  /// camera and shadow then follow the head proxy; the shadow gets null if that proxy has no
  /// collider.
  /// </summary>
  public void Kill() {
    ReleaseBone("hip");
    cameraSetter.followObject = headTransform;
    shadowController.followedCollider = headTransform.GetComponent<Collider2D>();
    DeathFace();
  }

  /// <summary>
  /// Frees bone b and its not-yet-free descendants. For each one it moves the proxy to the free
  /// layer, restores its recorded velocity and sets the angular drag. Only b loses its parent link
  /// and its hinge, so released descendants stay hinged to it. Example: releasing "l_arm_lower"
  /// lets its child bones swing on it as one piece.
  /// </summary>
  private void ReleaseBone(string name) {
    Bone b = skeleton.FindBone(name);
    foreach(Bone bb in skeleton.Bones) {
      // Depends on skeleton.Bones listing every parent before its children, so a child finds its
      // parent already in freeBones; a later child of a released bone is carried along this way.
      // A bone freed by an earlier release keeps its own velocity and entry.
      if(!freeBones.Contains(bb) && (bb == b || freeBones.Contains(bb.Parent))) {
        if(bb == b)
          bb.parent = null;
        freeBones.Add(bb);

        boneTable[bb].SetParent(null);
        boneTable[bb].gameObject.layer = freeRagdollLayer;

        Rigidbody2D rb = boneTable[bb].GetComponent<Rigidbody2D>();
        rb.velocity = bodiesVelocity[rb];
        rb.angularDrag = angularDrag;
      }
    }

    Destroy(boneTable[b].GetComponent<HingeJoint2D>());
  }


  /// <summary>
  /// Stops burn rolls and kinematic driving once the controller reports death.
  /// </summary>
  private void FixedUpdate () {
    if(controller.IsDead)
      return;

    // Walks backwards so RemoveAt does not skip entries. Per step there is a 0.2% chance the burn
    // stops and a 4.8% chance of 1 to 4 damage, since Range's int max is exclusive. With a 0.02 s
    // fixed step that is about 2.4 hits per second and a stop after about 10 seconds on average.
    for (int i = bodyPartsToHurtOverTime.Count - 1; i >= 0; i--) {
      float rand = UnityEngine.Random.value;
      if(rand <= 0.002f) {
        controller.StopBurningBodyPart(bodyPartsToHurtOverTime[i]);
        bodyPartsToHurtOverTime.RemoveAt(i);
      }
      else if(rand <= 0.05f) {
        controller.HurtBodyPart(bodyPartsToHurtOverTime[i], UnityEngine.Random.Range(1, 5));
        if(!controller.BodyPartsActive[bodyPartsToHurtOverTime[i]])
          bodyPartsToHurtOverTime.RemoveAt(i);
      }
    }

    // Skips proxies whose GameObject has been destroyed and compares as Unity null, and free
    // bones, which physics now drives.
    foreach(var pair in boneTable) {
      Bone b = pair.Key;
      Transform t = pair.Value;
      if(t == null)
        continue;

      if(freeBones.Contains(b))
        continue;

      Rigidbody2D rb = t.GetComponent<Rigidbody2D>();

      // Records the velocity needed to reach the animated pose in one step, e.g. 0.1 units at 0.02
      // s gives 5 units/s, so a release continues the motion.
      bodiesVelocity[rb] = (new Vector2(transform.position.x + b.worldX, transform.position.y + b.worldY) - rb.position) / Time.fixedDeltaTime;
      rb.MovePosition(new Vector2(transform.position.x + b.worldX, transform.position.y + b.worldY));
      rb.MoveRotation(transform.eulerAngles.z + b.WorldRotationX);
    }

  }

  /// <summary>
  /// Runs after the animation's world update. For each free bone it turns the proxy's world pose
  /// into local X, Y and rotation relative to a control transform. That control is the parent proxy
  /// while the bone is still hinged to a parent, otherwise the character root.
  /// </summary>
  void SkeletonAnimation_UpdateWorld(ISkeletonAnimation skeletonRenderer) {
    foreach(var pair in boneTable) {
      Bone b = pair.Key;
      Transform t = pair.Value;

      if(t == null)
        continue;

      if(!freeBones.Contains(b))
        continue;

      HingeJoint2D joint = t.GetComponent<HingeJoint2D>();
      Transform controlTransform = transform;
      // The released root keeps its hinge until the deferred Destroy runs, so its cleared parent
      // also marks it.
      if(joint != null && b.parent != null) {
        Bone parentBone = b.Parent; //Note: do not use b.parentBone. b.parentBone is set to null when parent bone is released.
        controlTransform = boneTable[parentBone];
      }

      helper.position = controlTransform.position;
      helper.rotation = controlTransform.rotation;
      // Z scale is forced to 1 because proxies carry a zero z scale, which would make the inverse
      // transform degenerate.
      helper.localScale = new Vector3(
        controlTransform.localScale.x,
        controlTransform.localScale.y,
        1
        );

      Vector3 pos = t.position;
      pos = helper.InverseTransformPoint(pos);
      b.X = pos.x;
      b.Y = pos.y;
      
      // The proxy's x axis in control space gives the local angle, e.g. a direction of (0, 1)
      // becomes 90 degrees.
      Vector3 rot = helper.InverseTransformDirection(t.right);
      float angle = Mathf.Atan2(rot.y, rot.x) * Mathf.Rad2Deg;
      b.Rotation = angle;
    }
  }

  /// <summary>
  /// Throws KeyNotFoundException for a bone outside the starting bone's subtree or before
  /// Initialize has run.
  /// </summary>
  public Transform GetBoneTransform(Bone bone) {
    return boneTable[bone];
  }
}
