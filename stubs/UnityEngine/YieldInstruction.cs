// Stand-in for the Unity engine: YieldInstruction and the yield family (WaitForSeconds, WaitForEndOfFrame,
// CustomYieldInstruction, WaitUntil, WaitWhile, WaitForSecondsRealtime) and AsyncOperation.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_WaitUntilTime) return true;
                m_WaitUntilTime = -1f;
                return false;
            }
        }
    }

    // An engine stand-in that completes an operation later calls SetDone() (or constructs it done with base(true)).
    public class AsyncOperation : YieldInstruction
    {
        bool m_done;
        Action<AsyncOperation> m_completed;

        public AsyncOperation() { }
        internal AsyncOperation(bool done) { m_done = done; }

        public bool isDone => m_done;
        /// <summary>
        /// Unity reports intermediate progress while loading; this stub gives only 0 or 1.
        /// </summary>
        public float progress => m_done ? 1f : 0f;
        public int priority { get; set; }
        /// <summary>
        /// Stored but ignored: Unity holds a scene load at 0.9 progress while this is false,
        /// whereas here completion waits only for SetDone.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (m_done) value?.Invoke(this); else m_completed += value; }
            remove { m_completed -= value; }
        }

        internal void SetDone()
        {
            if (m_done) return;
            m_done = true;
            m_completed?.Invoke(this);
        }
    }
}
