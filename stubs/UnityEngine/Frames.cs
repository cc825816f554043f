// Stand-in for the Unity engine (not Unity): Unity plays frames itself; here Frames.Play does it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Frames
    {
        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public Stopwatch waited;
        }

        /// <summary>
        /// Plays frames until no routine and no pending Start is left. Returns false when
        /// timeLimitSeconds pass first.
        /// </summary>
        public static bool Play(float timeLimitSeconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (pendingStarts.Count > 0 || routines.Count > 0)
            {
                if (clock.Elapsed.TotalSeconds > timeLimitSeconds) return false;
                Routine[] running = routines.ToArray();
                MonoBehaviour[] starting = pendingStarts.ToArray();
                pendingStarts.Clear();
                // A Start that returns IEnumerator runs none of its body here, because its result
                // is dropped; Unity runs such a Start as a coroutine.
                foreach (MonoBehaviour component in starting) Call(component, "Start");
                foreach (Routine routine in running)
                {
                    if (routines.Contains(routine) && Ready(routine)) Step(routine);
                }
                Thread.Sleep(10);
            }
            return true;
        }

        internal static void Added(MonoBehaviour component)
        {
            Call(component, "Awake");
            pendingStarts.Add(component);
        }

        /// <summary>
        /// Destruction takes effect at once and calls no OnDestroy in this stub; Unity delays it
        /// until after the current frame's Update loop.
        /// </summary>
        internal static void Remove(GameObject gameObject)
        {
            scene.Remove(gameObject);
            pendingStarts.RemoveAll(component => component.gameObject == gameObject);
            routines.RemoveAll(routine => routine.owner.gameObject == gameObject);
        }

        /// <summary>Runs the routine at once up to its first yield; later frames resume it.</summary>
        internal static void Run(MonoBehaviour owner, IEnumerator body)
        {
            Routine routine = new Routine { owner = owner, body = body };
            routines.Add(routine);
            Step(routine);
        }

        static void Call(MonoBehaviour component, string methodName)
        {
            MethodInfo method = component.GetType().GetMethod(methodName, AnyInstance, null, Type.EmptyTypes, null);
            if (method != null) method.Invoke(component, null);
        }

        static bool Ready(Routine routine)
        {
            WaitForSeconds wait = routine.body.Current as WaitForSeconds;
            if (wait != null) return routine.waited.Elapsed.TotalSeconds >= wait.seconds;
            WWW www = routine.body.Current as WWW;
            if (www != null) return www.isDone;
            return true;
        }

        static void Step(Routine routine)
        {
            try
            {
                if (routine.body.MoveNext())
                {
                    routine.waited = Stopwatch.StartNew();
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            routines.Remove(routine);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
