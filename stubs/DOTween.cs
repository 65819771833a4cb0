// Small working replacement for DOTween (namespace DG.Tweening): not DOTween, only the tweens and members
// that the game's scripts call (path, move and scale), played once a frame on the engine stand-in's scaled time.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening.Plugins.Core.PathCore { internal class Namespace { } }

namespace DG.Tweening.Plugins.Options { internal class Namespace { } }

namespace DG.Tweening
{
    public enum PathType { Linear, CatmullRom }

    public enum Ease { Linear, InQuad }

    public static class ShortcutExtensions
    {
        public static Tween DOPath(this Transform target, Vector3[] waypoints, float duration, PathType pathType) =>
            new Tween(target, duration) { waypoints = waypoints, path_type = pathType }.Build();

        public static Tween DOMove(this Transform target, Vector3 end, float duration) =>
            new Tween(target, duration) { getter = () => target.position, setter = v => target.position = v, to = end };

        public static Tween DOScale(this Transform target, Vector3 end, float duration) =>
            new Tween(target, duration) { getter = () => target.localScale, setter = v => target.localScale = v, to = end };

        // Pauses every tween of that transform.
        public static int DOPause(this Transform target)
        {
            List<Tween> tweens = Tween.all.Where(t => t.target == target).ToList();
            tweens.ForEach(t => t.Pause());
            return tweens.Count;
        }
    }

    public class Tween
    {
        internal static readonly List<Tween> all = new List<Tween>();
        private const int samples = 16; // points taken on each stretch of a path between two waypoints

        public float timeScale = 1f;
        internal readonly Transform target;
        private readonly float duration;
        private float elapsed;
        private float delay;
        private int loops = 1;
        private bool playing = true;
        private bool backwards;
        private bool begun;
        private bool completed;
        /// <summary>
        /// Tweens start Linear here; DOTween's default ease is OutQuad.
        /// </summary>
        private Ease ease = Ease.Linear;
        private Action on_complete;

        // a move or scale tween: from the value at its start to the given one
        internal Func<Vector3> getter;
        internal Action<Vector3> setter;
        internal Vector3 to;
        private Vector3 from;

        // a path tween: points on the curve, and the length of the curve up to each
        internal Vector3[] waypoints;
        internal PathType path_type;
        private bool close_path;
        private float look_ahead = -1f;
        private Vector3[] points;
        private float[] lengths;

        internal Tween(Transform target, float duration)
        {
            this.target = target;
            this.duration = duration;
            all.Add(this);
        }

        // DOPath built the path open: only a closed one is built again.
        public Tween SetOptions(bool closePath)
        {
            close_path = closePath;
            return closePath ? Build() : this;
        }

        public Tween SetLookAt(float lookAhead)
        {
            look_ahead = lookAhead;
            return this;
        }

        public Tween SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        public Tween SetLoops(int loops)
        {
            this.loops = loops;
            return this;
        }

        public Tween SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        public Tween OnComplete(Action action)
        {
            on_complete = action;
            return this;
        }

        public void PlayForward()
        {
            backwards = false;
            playing = true;
        }

        public void PlayBackwards()
        {
            backwards = true;
            playing = true;
        }

        public void Pause() => playing = false;

        public void Goto(float to, bool andPlay = false)
        {
            delay = 0f;
            elapsed = Math.Clamp(to, 0f, Duration(true));
            Begin();
            Apply();
            playing = andPlay;
            Complete();
        }

        // Goes to the time at which waypoint index is reached.
        public void GotoWaypoint(int index, bool andPlay = false) =>
            Goto(lengths[index * samples] / PathLength() * duration, andPlay);

        public float Duration(bool includeLoops = true) => includeLoops ? duration * loops : duration;

        public float ElapsedPercentage(bool includeLoops = true) => includeLoops ? elapsed / Duration(true) : LoopPercentage();

        public float ElapsedDirectionalPercentage() => LoopPercentage();

        public float PathLength() => lengths[lengths.Length - 1];

        // The point at that share of the path's length.
        public Vector3 PathGetPoint(float percentage)
        {
            float d = Math.Clamp(percentage, 0f, 1f) * PathLength();
            int i = Array.BinarySearch(lengths, d);
            if (i >= 0)
            {
                return points[i];
            }
            i = ~i;
            return points[i - 1] + (points[i] - points[i - 1]) * ((d - lengths[i - 1]) / (lengths[i] - lengths[i - 1]));
        }

        internal static void UpdateAll(float delta_time)
        {
            foreach (Tween tween in all.ToList())
            {
                tween.Update(delta_time);
            }
        }

        private void Update(float delta_time)
        {
            if (target.gameObject.gone)
            {
                all.Remove(this);
                return;
            }
            if (!playing)
            {
                return;
            }
            if (delay > 0f)
            {
                delay -= delta_time;
                if (delay > 0f)
                {
                    return;
                }
                delta_time = -delay;
                delay = 0f;
            }

            Begin();
            elapsed = Math.Clamp(elapsed + delta_time * timeScale * (backwards ? -1f : 1f), 0f, Duration(true));
            Apply();
            if (backwards ? elapsed <= 0f : elapsed >= Duration(true))
            {
                // A finished tween only stops and stays in the list until its object goes, so it
                // can be played again. DOTween by default kills a tween once it completes.
                playing = false;
            }
            Complete();
        }

        // OnComplete, once, when the tween is at its end, played forward or gone to.
        private void Complete()
        {
            if (!completed && elapsed >= Duration(true))
            {
                completed = true;
                try
                {
                    on_complete?.Invoke();
                }
                catch (Exception e)
                {
                    Engine.Report(e);
                }
            }
        }

        private void Begin()
        {
            if (!begun && getter != null)
            {
                from = getter();
            }
            begun = true;
        }

        private float LoopPercentage() => elapsed >= Duration(true) ? 1f : elapsed % duration / duration;

        private void Apply()
        {
            float share = LoopPercentage();
            if (ease == Ease.InQuad)
            {
                share *= share;
            }

            if (points == null)
            {
                setter(from + (to - from) * share);
                return;
            }
            target.position = PathGetPoint(share);
            if (look_ahead < 0f)
            {
                return;
            }
            Vector3 ahead = PathGetPoint(share + look_ahead) - target.position;
            if (ahead.magnitude > 0f)
            {
                // Turns the object about z only, so that its x axis points along the path.
                // DOTween's look-ahead turns the object's forward axis toward the point ahead
                // instead.
                target.localRotation = Quaternion.Euler(0f, 0f, (float)(Math.Atan2(ahead.y, ahead.x) * 180 / Math.PI));
            }
        }

        // Samples the Catmull-Rom curve (or the straight lines) through the waypoints, and its length so far at each sample.
        internal Tween Build()
        {
            List<Vector3> p = waypoints.ToList();
            if (close_path)
            {
                p.Add(p[0]);
            }
            points = new Vector3[(p.Count - 1) * samples + 1];
            lengths = new float[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                int n = Math.Min(i / samples, p.Count - 2);
                float s = (i - n * samples) / (float)samples;
                Vector3 p0 = p[Math.Max(n - 1, 0)], p1 = p[n], p2 = p[n + 1], p3 = p[Math.Min(n + 2, p.Count - 1)];
                points[i] = path_type == PathType.Linear ? p1 + (p2 - p1) * s
                    : (p1 * 2f + (p2 - p0) * s + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * (s * s) + (p3 - p0 + (p1 - p2) * 3f) * (s * s * s)) * 0.5f;
                if (i > 0)
                {
                    lengths[i] = lengths[i - 1] + (points[i] - points[i - 1]).magnitude;
                }
            }
            return this;
        }
    }
}
