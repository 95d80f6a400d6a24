using UnityEngine;
using Spine.Unity;

/// <summary>
/// A character drawn in the UI (mystery box reveal, selector preview) with the same Spine data as
/// the runner.
/// </summary>
public class CharacterRagdollUI : MonoBehaviour
{
    private SkeletonGraphic skeletonGraphic;

    public SkeletonGraphic SkeletonGraphic
    {
        get
        {
            if (skeletonGraphic == null)
            {
                skeletonGraphic = GetComponent<SkeletonGraphic>();
            }
            return skeletonGraphic;
        }
    }

    public void SetSkeleton(string characterHandler)
    {
        SkeletonGraphic.skeletonDataAsset = (SkeletonDataAsset)Resources.Load(string.Format("Characters/Spines/{0}/{0}_SkeletonData", characterHandler), typeof(SkeletonDataAsset));
        SkeletonGraphic.Initialize(true);
    }
}
