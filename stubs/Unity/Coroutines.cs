// Stand-in for Unity's coroutine scheduler and yield instructions (not Unity). Resume points follow
// Unity: null next frame after Update, WaitForSeconds in scaled time, WaitForSecondsRealtime in real
// time, WaitForEndOfFrame at the end of the frame, WaitForFixedUpdate after the next physics step,
// a yielded Coroutine or IEnumerator when it finishes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// In this stub WaitForSecondsRealtime derives from YieldInstruction. Unity makes it a
    /// CustomYieldInstruction, which is an IEnumerator with a settable waitTime property.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal CoroutineScheduler.Phase phase;
        internal float resumeAt;
        internal int readyFrame;
        internal Coroutine waitingOn;
        internal bool done, stopRequested, running;
    }

    internal sealed class CoroutineScheduler
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame, Realtime, Child }
        readonly List<Coroutine> active = new List<Coroutine>();

        public void Clear() => active.Clear();

        public Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            active.Add(co);
            Step(co);
            return co;
        }

        public void Stop(Coroutine co)
        {
            if (co == null || co.done) return;
            if (co.running) co.stopRequested = true; else Finish(co);
        }

        public void StopAll(MonoBehaviour owner)
        {
            foreach (var co in active.Where(c => c.owner == (object)owner).ToList()) Stop(co);
        }

        public void Resume(Phase phase)
        {
            foreach (var co in active.ToList())
            {
                if (co.done || co.running) continue;
                bool ready = phase switch
                {
                    Phase.Update => (co.phase == Phase.Update && Time.frameCount >= co.readyFrame && Time.time >= co.resumeAt - 1e-5f)
                                    || (co.phase == Phase.Realtime && Time.realtimeSinceStartup >= co.resumeAt - 1e-5f),
                    _ => co.phase == phase && Time.frameCount >= co.readyFrame,
                };
                if (ready) Step(co);
            }
            active.RemoveAll(c => c.done);
        }

        void Step(Coroutine co)
        {
            while (true)
            {
                if (co.done) return;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) { Finish(co); return; }
                var top = co.stack.Peek();
                bool moved;
                co.running = true;
                try { moved = top.MoveNext(); }
                catch (Exception e) { co.running = false; Debug.LogException(e); Finish(co); return; }
                co.running = false;
                if (co.stopRequested) { Finish(co); return; }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    // Here several coroutines can wait on the same child, and they all resume when
                    // it finishes. Unity logs an error when a second coroutine waits on a
                    // coroutine that already has a waiter.
                    case Coroutine child when !child.done:
                        co.phase = Phase.Child; co.waitingOn = child;
                        return;
                    case Coroutine _:
                        continue;
                    case WaitForSeconds w:
                        co.phase = Phase.Update; co.resumeAt = Time.time + w.seconds; co.readyFrame = Time.frameCount + 1;
                        return;
                    case WaitForSecondsRealtime r:
                        co.phase = Phase.Realtime; co.resumeAt = Time.realtimeSinceStartup + r.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.phase = Phase.EndOfFrame; co.readyFrame = Time.frameCount;
                        return;
                    case WaitForFixedUpdate _:
                        co.phase = Phase.FixedUpdate; co.readyFrame = 0;
                        return;
                    default:
                        co.phase = Phase.Update; co.resumeAt = 0; co.readyFrame = Time.frameCount + 1;
                        return;
                }
            }
        }

        void Finish(Coroutine co)
        {
            if (co.done) return;
            co.done = true;
            co.stack.Clear();
            active.Remove(co);
            // A coroutine waiting on this one resumes at once, as in Unity.
            foreach (var parent in active.Where(c => c.phase == Phase.Child && c.waitingOn == co && !c.done).ToList())
            {
                parent.waitingOn = null;
                Step(parent);
            }
        }
    }
}
