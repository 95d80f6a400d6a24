// Stand-in for the Spine runtime's AnimationState, tracks and events (library not available here).
using System;
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        // Host-facing: events the art would raise, by time in the animation.
        public readonly List<Event> events = new List<Event>();

        public string Name { get; private set; }
        public float Duration { get; set; }

        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public Animation AddEvent(float time, string name, string value = null)
        {
            Event e = new Event(time, new EventData(name));
            e.String = value;
            events.Add(e);
            return this;
        }
    }

    public class EventData
    {
        public string Name { get; private set; }

        public EventData(string name)
        {
            Name = name;
        }
    }

    public class Event
    {
        public EventData Data { get; private set; }
        public float Time { get; private set; }
        public string String { get; set; }

        public Event(float time, EventData data)
        {
            Time = time;
            Data = data;
        }
    }

    public class TrackEntry
    {
        public int TrackIndex { get; internal set; }
        public Animation Animation { get; internal set; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        // Seconds played; below zero while an entry on an empty track waits out its delay.
        public float TrackTime { get; set; }
        public TrackEntry Next { get; internal set; }
    }

    public class AnimationState
    {
        public delegate void EventDelegate(AnimationState state, int trackIndex, Spine.Event e);

        private readonly SkeletonData data;
        private readonly List<TrackEntry> tracks = new List<TrackEntry>();

        /// <summary>
        /// This is the only callback here; the Spine runtime also raises start, end and complete
        /// notifications, and this class never does.
        /// </summary>
        public event EventDelegate Event;

        public float TimeScale { get; set; }

        public AnimationState(SkeletonData data)
        {
            // A null data argument gives a blank skeleton data here, with only a root bone, where
            // the Spine runtime throws ArgumentNullException.
            this.data = data ?? new SkeletonData();
            TimeScale = 1f;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        private TrackEntry Entry(int trackIndex, string animationName, bool loop)
        {
            while (tracks.Count <= trackIndex) tracks.Add(null);
            TrackEntry e = new TrackEntry();
            e.TrackIndex = trackIndex;
            // An animation name the data lacks yields a new animation lasting 1 s, added to the
            // data, where Spine's SetAnimation and AddAnimation throw ArgumentException for an
            // unknown name.
            e.Animation = data.FindAnimation(animationName);
            e.Loop = loop;
            return e;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry e = Entry(trackIndex, animationName, loop);
            tracks[trackIndex] = e;
            return e;
        }

        // Queues after the last entry of the track: delay counts from that entry's start, and a delay of
        // zero or less counts from its end.
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry e = Entry(trackIndex, animationName, loop);
            TrackEntry last = tracks[trackIndex];
            if (last == null)
            {
                e.Delay = Math.Max(delay, 0f);
                e.TrackTime = -e.Delay;
                tracks[trackIndex] = e;
                return e;
            }
            while (last.Next != null) last = last.Next;
            e.Delay = delay <= 0f ? last.Animation.Duration + delay : delay;
            last.Next = e;
            return e;
        }

        public void ClearTracks()
        {
            tracks.Clear();
        }

        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry e = tracks[i];
                if (e == null) continue;
                float from = e.TrackTime;
                e.TrackTime += delta;
                Raise(i, e, from, e.TrackTime);
                // A handler may have changed the track.
                if (i >= tracks.Count || tracks[i] != e) continue;
                while (e.Next != null && e.TrackTime >= e.Next.Delay)
                {
                    e.Next.TrackTime = e.TrackTime - e.Next.Delay;
                    e = tracks[i] = e.Next;
                }
            }
        }

        // Raises the animation's events whose time falls in (from, to], every loop round for looping entries.
        private void Raise(int trackIndex, TrackEntry entry, float from, float to)
        {
            Animation a = entry.Animation;
            float d = a.Duration;
            if (a.events.Count == 0 || to <= from || d <= 0f) return;
            int last = entry.Loop ? (int)Math.Floor(to / d) : 0;
            for (int k = entry.Loop ? (int)Math.Floor(Math.Max(from, 0f) / d) : 0; k <= last; k++)
            {
                foreach (Spine.Event ev in a.events)
                {
                    float t = k * d + ev.Time;
                    if (t > from && t <= to && Event != null && trackIndex < tracks.Count && tracks[trackIndex] == entry) Event(this, trackIndex, ev);
                }
            }
        }
    }
}
