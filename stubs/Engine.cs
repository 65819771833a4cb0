// Stand-in for the Unity engine's frame loop: not Unity. The host builds the scene and calls Step once a
// frame: Start, trigger messages, Update, coroutines, tweens, then the objects destroyed in the frame go.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float until;
        }

        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // Empties the scene and sets the clock back, for a new run.
        public static void Reset()
        {
            GameObject.all.Clear();
            routines.Clear();
            touching.Clear();
            DG.Tweening.Tween.all.Clear();
            Time.time = 0f;
            Time.timeScale = 1f;
            Input.button_down = false;
        }

        public static void Step(float step)
        {
            Time.deltaTime = step * Time.timeScale;
            Time.time += Time.deltaTime;

            List<MonoBehaviour> fresh;
            while ((fresh = Behaviours().Where(b => !b.started).ToList()).Count > 0)
            {
                foreach (MonoBehaviour behaviour in fresh)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }

            Triggers();

            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.started).ToList())
            {
                Send(behaviour, "Update");
            }

            foreach (Routine routine in routines.ToList())
            {
                if (routine.owner.gameObject.gone)
                {
                    routines.Remove(routine);
                }
                else if (Time.time >= routine.until)
                {
                    Resume(routine);
                }
            }

            DG.Tweening.Tween.UpdateAll(Time.deltaTime);

            foreach (GameObject gone in GameObject.all.Where(g => g.gone).ToList())
            {
                gone.removed = true;
                GameObject.all.Remove(gone);
            }
            Input.button_down = false;
        }

        // Runs the named IEnumerator method at once up to its first yield.
        internal static void StartCoroutine(MonoBehaviour owner, string method_name)
        {
            MethodInfo method = owner.GetType().GetMethod(method_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Routine routine = new Routine { owner = owner, body = (IEnumerator)method.Invoke(owner, null) };
            routines.Add(routine);
            Resume(routine);
        }

        // What Unity writes to its console when a script throws; the frame goes on.
        internal static void Report(Exception e) => Console.WriteLine(e);

        private static IEnumerable<MonoBehaviour> Behaviours() =>
            GameObject.all.Where(g => g.inScene).SelectMany(g => g.components.OfType<MonoBehaviour>());

        private static void Resume(Routine routine)
        {
            bool more;
            try
            {
                more = routine.body.MoveNext();
            }
            catch (Exception e)
            {
                Report(e);
                more = false;
            }

            if (more)
            {
                routine.until = Time.time + ((WaitForSeconds)routine.body.Current).seconds;
            }
            else
            {
                routines.Remove(routine);
            }
        }

        // OnTriggerEnter when two spheres start to overlap, OnTriggerStay on every later frame while they do.
        private static void Triggers()
        {
            List<Collider> colliders = GameObject.all.Where(g => g.inScene).SelectMany(g => g.components.OfType<Collider>()).ToList();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // Any two colliders in the scene meet when their centres are closer than the
                    // sum of their radii. Unity also needs a Rigidbody on one of them and a
                    // trigger flag.
                    if ((a.transform.position - b.transform.position).magnitude < a.radius + b.radius)
                    {
                        now.Add((a, b));
                    }
                }
            }

            foreach ((Collider a, Collider b) in now)
            {
                // OnTriggerStay comes once a frame here, where Unity sends it on physics steps. No
                // OnTriggerExit is sent when a pair parts, though Unity sends one.
                string message = touching.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter";
                SendAll(a.gameObject, message, b);
                SendAll(b.gameObject, message, a);
            }
            touching = now;
        }

        private static void SendAll(GameObject target, string message, Collider other)
        {
            foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>().ToList())
            {
                Send(behaviour, message, other);
            }
        }

        // Calls a script's message by name, private or not, as Unity does.
        private static void Send(MonoBehaviour target, string message, params object[] args)
        {
            if (!messages.TryGetValue((target.GetType(), message), out MethodInfo method))
            {
                method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                messages[(target.GetType(), message)] = method;
            }

            try
            {
                method?.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }
    }
}
