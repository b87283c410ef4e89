// Stand-in for Unity's UnityEngine.MonoBehaviour, ScriptableObject and coroutine yield types (the engine is not rebuilt here).
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName) { var c = StartCoroutine((IEnumerator)EngineLoop.CallMessage(this, methodName)); c.m_Method = methodName; return c; }
        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutines(this, c => c == routine);
        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(this, c => c.m_Root == routine);
        public void StopCoroutine(string methodName) => EngineLoop.StopCoroutines(this, c => c.m_Method == methodName);
        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineLoop.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);
        public bool IsInvoking() => EngineLoop.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject() { EngineLoop.RegisterAsset(this); }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.CallMessage(so, "Awake");
            EngineLoop.CallMessage(so, "OnEnable");
            return so;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_Until;
        public float waitTime { get; set; }
        /// <summary>
        /// The end time is fixed here at construction, so setting waitTime later changes nothing.
        /// Unity's version reads waitTime when it is first polled and resets after it finishes, so
        /// one instance can be yielded again.
        /// </summary>
        public WaitForSecondsRealtime(float time) { waitTime = time; m_Until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_Until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_P;
        public WaitUntil(Func<bool> predicate) { m_P = predicate; }
        public override bool keepWaiting => !m_P();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_P;
        public WaitWhile(Func<bool> predicate) { m_P = predicate; }
        public override bool keepWaiting => m_P();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal string m_Method;
        internal readonly System.Collections.Generic.Stack<IEnumerator> m_Stack = new System.Collections.Generic.Stack<IEnumerator>();
        internal object m_Wait;        // what the routine yielded last
        internal float m_WaitUntil;    // for WaitForSeconds (scaled time)
        internal bool m_Done;
        internal int m_Frame;
        internal Coroutine(MonoBehaviour owner, IEnumerator root) { m_Owner = owner; m_Root = root; m_Stack.Push(root); }
    }
}
