// Stand-in for the Unity engine (not the engine itself): YieldInstruction, Coroutine (and how the stand-in runs it), WaitForSeconds, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        double resumeAt;          // game time a WaitForSeconds waits for
        Coroutine waitFor;        // a yielded coroutine
        int yieldedFrame;         // never resumed in the frame it yielded in

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        // Runs the routine up to its next yield; a yielded IEnumerator runs nested at once.
        internal void Advance()
        {
            while (!done)
            {
                if (stack.Count == 0) { done = true; return; }
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { EngineHost.Report(e); done = true; return; }
                if (!more) { stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waitFor = y as Coroutine;
                resumeAt = y is WaitForSeconds w ? Time.timeD + w.seconds : 0;
                yieldedFrame = EngineHost.frame;
                return;
            }
        }

        bool Ready()
        {
            if (yieldedFrame >= EngineHost.frame) return false;
            if (waitFor != null) return waitFor.done;
            return Time.timeD >= resumeAt - 1e-6;
        }

        // Once a frame, after Update.
        internal static void ResumeAll()
        {
            foreach (var co in EngineHost.coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.m_Destroyed || co.owner.m_Dying || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (co.Ready()) co.Advance();
            }
            EngineHost.coroutines.RemoveAll(c => c.done);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in EngineHost.coroutines) if (ReferenceEquals(co.owner, owner)) co.done = true;
        }
    }
}
