// Stand-in for spine-unity's assets and components (library not available here). Nothing renders: the
// components hold a skeleton and advance its AnimationState each frame.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public interface ISkeletonAnimation
    {
    }

    public class SpineBone : PropertyAttribute
    {
    }

    public class AtlasAsset : ScriptableObject
    {
        public void Reset()
        {
        }
    }

    // A blank placeholder: its SkeletonData starts with a root bone only and is kept across Reset.
    public class SkeletonDataAsset : ScriptableObject
    {
        public AtlasAsset[] atlasAssets = new AtlasAsset[0];
        public float scale = 0.01f;
        public float defaultMix = 0.2f;
        private SkeletonData data;

        public void Reset()
        {
        }

        /// <summary>
        /// The quiet flag is ignored and a data object is always returned, where spine-unity
        /// returns null when the JSON or atlas is missing and logs an error unless quiet is set.
        /// </summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (data == null) data = new SkeletonData();
            return data;
        }

        internal static SkeletonData DataOf(SkeletonDataAsset asset)
        {
            return asset != null ? asset.GetSkeletonData(true) : new SkeletonData();
        }
    }

    public static class SkeletonExtensions
    {
        public static Vector2 GetSkeletonSpacePosition(this Bone bone)
        {
            return new Vector2(bone.worldX, bone.worldY);
        }
    }

    public class SkeletonUtility : MonoBehaviour
    {
        public static PolygonCollider2D AddBoundingBoxAsComponent(BoundingBoxAttachment box, GameObject gameObject, bool isTrigger = true)
        {
            Vector2[] points = new Vector2[box.Vertices.Length / 2];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new Vector2(box.Vertices[i * 2], box.Vertices[i * 2 + 1]);
            }
            PolygonCollider2D c = gameObject.AddComponent<PolygonCollider2D>();
            c.points = points;
            c.isTrigger = isTrigger;
            return c;
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        [NonSerialized] public Skeleton skeleton;
        [NonSerialized] public bool valid;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        public virtual void Awake()
        {
            Initialize(false);
        }

        // Without a data asset the skeleton comes from a blank one.
        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            // spine-unity instead logs an error, leaves valid false and builds no skeleton when no
            // data asset is set.
            skeleton = new Skeleton(SkeletonDataAsset.DataOf(skeletonDataAsset));
            valid = true;
        }
    }

    public class SkeletonAnimation : SkeletonRenderer, ISkeletonAnimation
    {
        [NonSerialized] public AnimationState state;
        public string startingAnimation;
        public bool loop;
        public float timeScale = 1f;

        public event Action<ISkeletonAnimation> UpdateWorld;

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            base.Initialize(overwrite);
            state = new AnimationState(skeleton.Data);
            if (!string.IsNullOrEmpty(startingAnimation)) state.SetAnimation(0, startingAnimation, loop);
        }

        public virtual void Update()
        {
            if (!valid) return;
            // There is no Apply step, so animations never pose the bones, where spine-unity
            // applies the state to the skeleton before it updates world transforms.
            state.Update(Time.deltaTime * timeScale);
            skeleton.UpdateWorldTransform();
            if (UpdateWorld != null)
            {
                UpdateWorld(this);
                skeleton.UpdateWorldTransform();
            }
        }
    }

    public class SkeletonGraphic : MaskableGraphic, ISkeletonAnimation
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string startingAnimation;
        public bool startingLoop;
        public float timeScale = 1f;
        [NonSerialized] private Skeleton skeleton;
        [NonSerialized] private AnimationState state;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        public void Initialize(bool overwrite)
        {
            if (state != null && !overwrite) return;
            skeleton = new Skeleton(SkeletonDataAsset.DataOf(skeletonDataAsset));
            state = new AnimationState(skeleton.Data);
            if (!string.IsNullOrEmpty(startingAnimation)) state.SetAnimation(0, startingAnimation, startingLoop);
        }

        public virtual void Update()
        {
            Initialize(false);
            state.Update(Time.deltaTime * timeScale);
        }
    }
}
