// Stand-in for the Unity engine: coroutines and the things they yield (WaitForSeconds, WaitForEndOfFrame, AsyncOperation...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    // Waits that many seconds of game time (Time.time).
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal int doneFrame;

        // Done from the frame after the request, as an asynchronous load in Unity takes at least a frame.
        public bool isDone { get { return Time.frameCount >= doneFrame; } }
    }

    // Resources.LoadAsync: loaded at once, reported done a frame later.
    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Object asset)
        {
            this.asset = asset;
            doneFrame = Time.frameCount + 1;
        }

        public Object asset { get; private set; }
    }

    // A running routine of a MonoBehaviour; yielding it waits until it has finished.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string method;   // the iterator method's name (for StopCoroutine(string))
        internal object current;           // what it last yielded
        internal int tick;                 // Engine.tick when it yielded
        internal int frame;                // Time.frameCount when it yielded
        internal double resumeTime;        // for WaitForSeconds
        internal bool done;
        List<Coroutine> waiters;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            // The compiler names an iterator's class "<Method>d__N".
            string type = routine.GetType().Name;
            int end = type.IndexOf('>');
            method = type.StartsWith("<") && end > 1 ? type.Substring(1, end - 1) : type;
        }

        // Runs to the next yield; a yielded routine or coroutine that has already finished doesn't stop it.
        // An exception is logged and ends the coroutine.
        internal void Advance()
        {
            while (!done)
            {
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (done)
                    return;
                if (!more)
                {
                    Finish();
                    return;
                }
                object yielded = routine.Current;
                if (yielded is IEnumerator)
                    yielded = owner.StartCoroutine((IEnumerator)yielded);
                current = yielded;
                tick = Engine.tick;
                frame = Time.frameCount;
                if (yielded is WaitForSeconds)
                    resumeTime = Time.now + ((WaitForSeconds)yielded).seconds;
                Coroutine child = yielded as Coroutine;
                if (child == null)
                    return;
                if (!child.done)
                {
                    if (child.waiters == null)
                        child.waiters = new List<Coroutine>();
                    child.waiters.Add(this);
                    return;
                }
            }
        }

        internal void Stop()
        {
            done = true;
            Engine.coroutines.Remove(this);
        }

        // Those waiting on it go on at once.
        void Finish()
        {
            Stop();
            if (waiters == null)
                return;
            foreach (Coroutine waiter in waiters)
            {
                if (!waiter.done && waiter.current == this)
                    waiter.Advance();
            }
        }
    }
}
