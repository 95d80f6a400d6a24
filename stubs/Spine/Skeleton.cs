// Stand-in for the Spine runtime's skeleton types (library not available here). Skeleton data is art, so a
// SkeletonData holds only the bones, slots and animations a host declares or src asks for by name.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class BoneData
    {
        internal int index;
        internal BoneData parent;
        internal float x, y, rotation;

        public string Name { get; private set; }

        public BoneData(int index, string name, BoneData parent)
        {
            this.index = index;
            Name = name;
            this.parent = parent;
        }
    }

    public class SlotData
    {
        internal int index;
        internal BoneData boneData;
        internal Attachment attachment;

        public string Name { get; private set; }

        public SlotData(int index, string name, BoneData boneData)
        {
            this.index = index;
            Name = name;
            this.boneData = boneData;
        }
    }

    public abstract class Attachment
    {
        public string Name { get; private set; }

        protected Attachment(string name)
        {
            Name = name;
        }
    }

    public class RegionAttachment : Attachment
    {
        public RegionAttachment(string name) : base(name)
        {
        }
    }

    public class BoundingBoxAttachment : Attachment
    {
        // Polygon corners as x, y pairs in world units: a 0.3 square by default.
        public float[] Vertices = { -0.15f, -0.15f, 0.15f, -0.15f, 0.15f, 0.15f, -0.15f, 0.15f };

        public BoundingBoxAttachment(string name) : base(name)
        {
        }
    }

    public class Skin
    {
        private readonly List<KeyValuePair<int, Attachment>> entries = new List<KeyValuePair<int, Attachment>>();

        public string Name { get; private set; }

        public Skin(string name)
        {
            Name = name;
        }

        public void AddAttachment(int slotIndex, Attachment attachment)
        {
            entries.Add(new KeyValuePair<int, Attachment>(slotIndex, attachment));
        }

        public void FindAttachmentsForSlot(int slotIndex, List<Attachment> attachments)
        {
            foreach (KeyValuePair<int, Attachment> e in entries)
            {
                if (e.Key == slotIndex) attachments.Add(e.Value);
            }
        }
    }

    public class SkeletonData
    {
        public readonly List<BoneData> bones = new List<BoneData>();
        public readonly List<SlotData> slots = new List<SlotData>();
        public readonly List<Animation> animations = new List<Animation>();

        public Skin DefaultSkin { get; set; }

        public SkeletonData()
        {
            DefaultSkin = new Skin("default");
            AddBone("root", null);
        }

        public BoneData FindBone(string name)
        {
            return bones.Find(delegate(BoneData b) { return b.Name == name; });
        }

        public SlotData FindSlot(string name)
        {
            return slots.Find(delegate(SlotData s) { return s.Name == name; });
        }

        // Host-facing: declares a bone under a parent bone (null for none) at a local offset and angle.
        public BoneData AddBone(string name, string parent, float x = 0f, float y = 0f, float rotation = 0f)
        {
            BoneData b = new BoneData(bones.Count, name, parent == null ? null : FindBone(parent));
            b.x = x;
            b.y = y;
            b.rotation = rotation;
            bones.Add(b);
            return b;
        }

        // Host-facing: declares a slot on a bone. Its setup attachment is a bounding box for "bb_" names,
        // else a region; extra attachments go into the default skin for the slot too.
        public SlotData AddSlot(string name, string bone, params Attachment[] extra)
        {
            SlotData s = new SlotData(slots.Count, name, FindBone(bone) ?? AddBone(bone, "root"));
            s.attachment = name.StartsWith("bb_") ? (Attachment)new BoundingBoxAttachment(name) : new RegionAttachment(name);
            slots.Add(s);
            DefaultSkin.AddAttachment(s.index, s.attachment);
            foreach (Attachment a in extra)
            {
                DefaultSkin.AddAttachment(s.index, a);
            }
            return s;
        }

        // Host-facing: declares an animation's length (unknown animations last 1 s).
        public Animation AddAnimation(string name, float duration)
        {
            Animation a = new Animation(name, duration);
            animations.Add(a);
            return a;
        }

        public Animation FindAnimation(string name)
        {
            return animations.Find(delegate(Animation a) { return a.Name == name; }) ?? AddAnimation(name, 1f);
        }
    }

    public class Bone
    {
        private readonly Bone setupParent;
        // Cleared by src when a ragdoll frees the bone: the bone then stands in skeleton space.
        public Bone parent;
        public float worldX, worldY;
        private float worldRotation;

        public BoneData Data { get; private set; }
        public List<Bone> Children { get; private set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }

        // The bone it was made under, even after parent is cleared.
        public Bone Parent
        {
            get { return setupParent; }
        }

        public float WorldRotationX
        {
            get { return worldRotation; }
        }

        public float WorldScaleX
        {
            get { return 1f; }
        }

        public float WorldScaleY
        {
            get { return 1f; }
        }

        public Bone(BoneData data, Bone parent)
        {
            Data = data;
            Children = new List<Bone>();
            setupParent = parent;
            if (parent != null) parent.Children.Add(this);
            SetToSetupPose();
        }

        public void SetToSetupPose()
        {
            parent = setupParent;
            X = Data.x;
            Y = Data.y;
            Rotation = Data.rotation;
        }

        public void UpdateWorldTransform()
        {
            worldX = X;
            worldY = Y;
            worldRotation = Rotation;
            if (parent != null)
            {
                double r = parent.worldRotation * Math.PI / 180.0;
                float cos = (float)Math.Cos(r), sin = (float)Math.Sin(r);
                worldX = parent.worldX + X * cos - Y * sin;
                worldY = parent.worldY + X * sin + Y * cos;
                worldRotation += parent.worldRotation;
            }
        }
    }

    public class Slot
    {
        public SlotData Data { get; private set; }
        public Bone Bone { get; private set; }
        public Attachment Attachment { get; set; }

        public Slot(SlotData data, Bone bone)
        {
            Data = data;
            Bone = bone;
            Attachment = data.attachment;
        }
    }

    public class Skeleton
    {
        public SkeletonData Data { get; private set; }
        public List<Bone> Bones { get; private set; }
        public List<Slot> Slots { get; private set; }
        public Skin Skin { get; set; }

        public Skeleton(SkeletonData data)
        {
            Data = data;
            Bones = new List<Bone>();
            Slots = new List<Slot>();
            Sync();
        }

        // Takes in bones and slots the data gained since, in the data's order, so indices match it.
        private void Sync()
        {
            for (int i = Bones.Count; i < Data.bones.Count; i++)
            {
                BoneData b = Data.bones[i];
                Bones.Add(new Bone(b, b.parent == null ? null : Bones[b.parent.index]));
                Bones[i].UpdateWorldTransform();
            }
            for (int i = Slots.Count; i < Data.slots.Count; i++)
            {
                Slots.Add(new Slot(Data.slots[i], Bones[Data.slots[i].boneData.index]));
            }
        }

        // An unknown name gets a bone under the root, made on first request.
        public Bone FindBone(string boneName)
        {
            BoneData b = Data.FindBone(boneName) ?? Data.AddBone(boneName, "root");
            Sync();
            return Bones[b.index];
        }

        // An unknown name gets a slot, made on first request, on a bone of the same name.
        public Slot FindSlot(string slotName)
        {
            SlotData s = Data.FindSlot(slotName) ?? Data.AddSlot(slotName, slotName);
            Sync();
            return Slots[s.index];
        }

        public void SetToSetupPose()
        {
            foreach (Bone b in Bones) b.SetToSetupPose();
            foreach (Slot s in Slots) s.Attachment = s.Data.attachment;
        }

        public void UpdateWorldTransform()
        {
            foreach (Bone b in Bones) b.UpdateWorldTransform();
        }
    }
}
