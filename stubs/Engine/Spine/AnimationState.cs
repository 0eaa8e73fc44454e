// Stand-in for the Spine runtime (namespace Spine): animation tracks whose animations complete after a fixed time on the engine clock.
using System.Collections.Generic;

namespace Spine
{
    /// <summary>The parsed skeleton; the stand-in keeps only its name (no bones, no art).</summary>
    public class SkeletonData
    {
        public string Name { get; set; }
    }

    public class TrackEntry
    {
        internal TrackEntry next;
        internal float time;
        internal bool started;

        public string AnimationName { get; internal set; }

        public int TrackIndex { get; internal set; }

        public bool Loop { get; set; }

        public float Delay { get; set; }

        public float TimeScale { get; set; }

        public float AnimationEnd { get; set; }

        public override string ToString()
        {
            return AnimationName ?? "<none>";
        }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        /// <summary>How long every animation lasts, in seconds of the engine clock.</summary>
        public static float AnimationDuration = 1f;

        private readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public event TrackEntryDelegate Start;
        public event TrackEntryDelegate End;
        public event TrackEntryDelegate Complete;

        public float TimeScale { get; set; }

        public AnimationState()
        {
            TimeScale = 1f;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry entry = NewEntry(trackIndex, animationName, loop, 0f);
            TrackEntry old = GetCurrent(trackIndex);
            SetCurrent(trackIndex, entry);
            if (old != null && End != null)
            {
                End(old);
            }
            Begin(entry);
            return entry;
        }

        /// <summary>Queues after the track's last entry; delay &lt;= 0 starts it when that one completes.</summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry last = GetCurrent(trackIndex);
            if (last == null)
            {
                TrackEntry first = NewEntry(trackIndex, animationName, loop, delay);
                SetCurrent(trackIndex, first);
                return first;
            }
            while (last.next != null)
            {
                last = last.next;
            }
            // A negative delay is dropped here and the entry waits the full previous AnimationEnd;
            // in Spine a delay at or below zero is added to the previous entry's end (less any mix
            // duration), so a negative one starts the entry earlier.
            last.next = NewEntry(trackIndex, animationName, loop, delay > 0f ? delay : last.AnimationEnd);
            return last.next;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        public void ClearTrack(int trackIndex)
        {
            TrackEntry old = GetCurrent(trackIndex);
            if (old == null)
            {
                return;
            }
            tracks[trackIndex] = null;
            if (End != null)
            {
                End(old);
            }
        }

        /// <summary>Advances every track; raises Complete at each end of an animation (each cycle when looped).</summary>
        public void Update(float delta)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry entry = tracks[i];
                if (entry == null)
                {
                    continue;
                }
                if (!entry.started)
                {
                    entry.Delay -= delta * TimeScale;
                    if (entry.Delay > 0f)
                    {
                        continue;
                    }
                    Begin(entry);
                    continue;
                }
                float before = entry.time;
                entry.time += delta * TimeScale * entry.TimeScale;
                if (entry.next != null && entry.time >= entry.next.Delay)
                {
                    if (before < entry.AnimationEnd && entry.time >= entry.AnimationEnd && Complete != null)
                    {
                        Complete(entry);
                    }
                    if (tracks[i] == entry)
                    {
                        TrackEntry next = entry.next;
                        next.Delay = 0f;
                        tracks[i] = next;
                        if (End != null)
                        {
                            End(entry);
                        }
                        if (tracks[i] == next)
                        {
                            Begin(next);
                        }
                    }
                    continue;
                }
                if (entry.Loop)
                {
                    int cycles = (int)(entry.time / entry.AnimationEnd) - (int)(before / entry.AnimationEnd);
                    for (int c = 0; c < cycles && tracks[i] == entry; c++)
                    {
                        if (Complete != null)
                        {
                            Complete(entry);
                        }
                    }
                }
                else if (before < entry.AnimationEnd && entry.time >= entry.AnimationEnd && Complete != null)
                {
                    Complete(entry);
                }
            }
        }

        private TrackEntry NewEntry(int trackIndex, string animationName, bool loop, float delay)
        {
            // Every entry ends after the one shared AnimationDuration, whatever its name; in
            // Spine, AnimationEnd is the named animation's own duration, and a name the skeleton
            // lacks throws ArgumentException.
            return new TrackEntry
            {
                TrackIndex = trackIndex,
                AnimationName = animationName,
                Loop = loop,
                Delay = delay,
                TimeScale = 1f,
                AnimationEnd = AnimationDuration
            };
        }

        private void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (tracks.Count <= trackIndex)
            {
                tracks.Add(null);
            }
            tracks[trackIndex] = entry;
        }

        private void Begin(TrackEntry entry)
        {
            entry.started = true;
            entry.time = 0f;
            if (Start != null)
            {
                Start(entry);
            }
        }
    }
}
