// Stand-in for the Unity engine: Coroutine, and the scheduler that steps coroutines at the frame phases Host runs.
// yield null / WaitForSeconds / AsyncOperation: resumed after Update of a later frame; WaitForEndOfFrame: after LateUpdate;
// a nested IEnumerator (CustomYieldInstruction too) runs as a child coroutine, a Coroutine is waited for; the waiting
// coroutine resumes as soon as the child ends.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_methodName;
        internal bool m_done;
        internal int m_readyTick;
        internal Func<bool> m_until;
        List<Coroutine> m_waiters;

        Coroutine() { }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var c = new Coroutine { m_owner = owner, m_routine = routine, m_methodName = name };
            owner.m_coroutines.Add(c);
            c.Step();
            return c;
        }

        internal void Stop()
        {
            m_done = true;
            m_owner.m_coroutines.Remove(this);
        }

        internal void Step()
        {
            while (!m_done)
            {
                object y;
                try
                {
                    if (!m_routine.MoveNext()) { Finish(); return; }
                    y = m_routine.Current;
                }
                catch (Exception e) { Debug.LogException(e, m_owner); Stop(); return; }
                if (m_done) return;
                switch (y)
                {
                    case WaitForEndOfFrame _: Host.s_endOfFrame.Add(this); return;
                    case WaitForSeconds w: float at = Time.time + w.m_Seconds; Poll(() => Time.time >= at); return;
                    case AsyncOperation op: Poll(() => op.isDone); return;
                    case Coroutine co:
                        if (co.m_done) Poll(null); else (co.m_waiters ??= new List<Coroutine>()).Add(this);
                        return;
                    case IEnumerator nested:
                        var child = Start(m_owner, nested, null);
                        if (child.m_done) continue;
                        (child.m_waiters ??= new List<Coroutine>()).Add(this);
                        return;
                    default: Poll(null); return;
                }
            }
        }

        void Poll(Func<bool> until)
        {
            m_readyTick = Host.s_tick + 1;
            m_until = until;
            Host.s_poll.Add(this);
        }

        void Finish()
        {
            Stop();
            if (m_waiters == null) return;
            foreach (var w in m_waiters.ToArray()) if (!w.m_done) w.Step();
        }
    }
}
