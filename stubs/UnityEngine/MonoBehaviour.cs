// Stand-in for the Unity engine: MonoBehaviour, the base of the game's scripts (coroutines and delayed calls).
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // A call queued by Invoke, due at a game time.
        internal sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal double due;
        }

        // Runs the routine at once up to its first yield; it then resumes as its yields ask (see Engine.Step).
        // Like Unity, an inactive object can't start one.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.inScene || !gameObject.activeInHierarchy || destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Engine.coroutines.ToArray())
            {
                if (c.owner == this && c.routine == routine)
                    c.Stop();
            }
        }

        // By the name of the iterator method that made the coroutine.
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in Engine.coroutines.ToArray())
            {
                if (c.owner == this && c.method == methodName)
                    c.Stop();
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Engine.coroutines.ToArray())
            {
                if (c.owner == this)
                    c.Stop();
            }
        }

        // Calls the method (private too) once that much game time has passed.
        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Invocation { owner = this, method = methodName, due = Time.now + time });
        }

        public void CancelInvoke()
        {
            Engine.invokes.RemoveAll(i => i.owner == this);
        }
    }
}
