// Stand-in for Unity's player loop (Unity engine): the host plays frames, names the scenes, sets the mouse and screen, registers resources and quits. Plain stand-in, not the product; nothing in src/ calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<(Object Target, float Time)> PendingDestroys = new List<(Object, float)>();
        internal static event Action FrameUpdate;

        /// <summary>Plays one frame: Start, Update, coroutines, LateUpdate, tweens and editor updates, scene loads begun last frame, end of frame, destroys.</summary>
        public static void PlayFrame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            // Of the per-frame messages, this loop sends only Start, Update and LateUpdate;
            // Unity's player loop also sends FixedUpdate at its fixed time step.
            var behaviours = Behaviours.Where(b => b && b.isActiveAndEnabled).ToList();
            foreach (var behaviour in behaviours.Where(b => !b.Started))
            {
                behaviour.Started = true;
                if (behaviour.isActiveAndEnabled)
                {
                    Messages.Send(behaviour, "Start");
                }
            }
            foreach (var behaviour in behaviours.Where(b => b && b.isActiveAndEnabled))
            {
                Messages.Send(behaviour, "Update");
            }
            ResumeCoroutines(false);
            foreach (var behaviour in behaviours.Where(b => b && b.isActiveAndEnabled))
            {
                Messages.Send(behaviour, "LateUpdate");
            }
            FrameUpdate?.Invoke();
            SceneManager.CompletePendingLoads();
            ResumeCoroutines(true);
            foreach (var pending in PendingDestroys.Where(p => p.Time <= Time.time).ToList())
            {
                PendingDestroys.Remove(pending);
                Object.DestroyImmediate(pending.Target);
            }
            Behaviours.RemoveAll(b => !b);
        }

        /// <summary>Names the scenes in build order.</summary>
        public static void SetScenes(params string[] sceneNames) => SceneManager.SetBuildScenes(sceneNames);

        public static void SetMousePosition(Vector3 position) => Input.mousePosition = position;

        public static void SetScreenSize(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        /// <summary>Makes an asset loadable through Resources.Load under its path below a Resources folder, without extension. A GameObject becomes a prefab asset: it leaves its scene, as prefabs are in none.</summary>
        public static void RegisterResource(string path, Object asset) => Resources.Register(path, asset);

        /// <summary>Tells whether an asset is loaded through Resources.Load and not unloaded since.</summary>
        public static bool IsResourceLoaded(Object asset) => Resources.IsLoaded(asset);

        /// <summary>Quits: OnApplicationQuit on every live behaviour, then Application.quitting.</summary>
        public static void Quit()
        {
            foreach (var behaviour in Behaviours.Where(b => b).ToList())
            {
                Messages.Send(behaviour, "OnApplicationQuit");
            }
            Application.RaiseQuitting();
        }

        internal static void Register(Behaviour behaviour)
        {
            if (behaviour is MonoBehaviour monoBehaviour && !Behaviours.Contains(monoBehaviour))
            {
                Behaviours.Add(monoBehaviour);
            }
        }

        internal static void ScheduleDestroy(Object target, float time) => PendingDestroys.Add((target, time));

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var coroutine in Coroutines.Where(c => ReferenceEquals(c.Owner, owner)).ToList())
            {
                Finish(coroutine);
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var coroutine in Coroutines.ToList())
            {
                if (!coroutine.Owner)
                {
                    Finish(coroutine);
                }
                else if (!coroutine.Done && coroutine.IsReady(endOfFrame))
                {
                    Step(coroutine);
                }
            }
        }

        static void Step(Coroutine coroutine)
        {
            while (!coroutine.Done)
            {
                var top = coroutine.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception, coroutine.Owner);
                    Finish(coroutine);
                    return;
                }
                if (!moved)
                {
                    coroutine.Stack.Pop();
                    if (coroutine.Stack.Count == 0)
                    {
                        Finish(coroutine);
                    }
                    continue;
                }
                if (top.Current is IEnumerator nested && top.Current is not Coroutine)
                {
                    coroutine.Stack.Push(nested);
                    continue;
                }
                coroutine.Wait(top.Current);
                return;
            }
        }

        static void Finish(Coroutine coroutine)
        {
            if (coroutine.Done)
            {
                return;
            }
            coroutine.Done = true;
            Coroutines.Remove(coroutine);
            foreach (var waiting in Coroutines.Where(c => c.WaitingFor == coroutine).ToList())
            {
                waiting.WaitingFor = null;
                Step(waiting);
            }
        }
    }

    /// <summary>
    /// In Unity, Coroutine derives from YieldInstruction; in this stub it is a plain sealed class.
    /// </summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Done;
        internal Coroutine WaitingFor;
        object Yielded;
        int YieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Stack.Push(routine);
        }

        internal void Wait(object yielded)
        {
            Yielded = yielded;
            YieldFrame = Time.frameCount;
            WaitingFor = yielded as Coroutine;
        }

        internal bool IsReady(bool endOfFrame)
        {
            switch (Yielded)
            {
                case WaitForEndOfFrame:
                    return endOfFrame;
                case Coroutine waited:
                    return !endOfFrame && waited.Done;
                case AsyncOperation operation:
                    return !endOfFrame && operation.isDone;
                default:
                    return !endOfFrame && Time.frameCount > YieldFrame;
            }
        }
    }

    /// <summary>
    /// This is a plain empty class here, whereas Unity's WaitForEndOfFrame derives from
    /// YieldInstruction.
    /// </summary>
    public sealed class WaitForEndOfFrame
    {
    }
}
