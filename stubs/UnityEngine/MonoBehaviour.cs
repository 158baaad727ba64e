// Stand-in for the Unity engine: MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // Declares no message (Awake, Update, ...): the game declares them with any access and virtuality.
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = EngineHost.Method(GetType(), methodName, 0);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return EngineHost.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
        }
        public void StopCoroutine(string methodName) { EngineHost.StopCoroutines(c => ReferenceEquals(c.owner, this) && c.method == methodName); }
        public void StopCoroutine(Coroutine routine) { EngineHost.StopCoroutines(c => c == routine); }

        public void Invoke(string methodName, float time) { EngineHost.AddInvoke(this, methodName, time, -1); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineHost.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { EngineHost.invokes.RemoveAll(i => ReferenceEquals(i.mb, this)); }
        public void CancelInvoke(string methodName) { EngineHost.invokes.RemoveAll(i => ReferenceEquals(i.mb, this) && i.method == methodName); }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;
        internal object wait;
        internal double until;
        internal int frame, fixedStep;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress jumps straight from 0 to 1 here, whereas Unity reports fractions while an
        /// operation is loading.
        /// </summary>
        public float progress { get { return isDone ? 1 : 0; } }
    }
}
