// Stand-in for the Unity engine: UnityAction delegates and UnityEvent (runtime listeners only, no persistent calls).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are kept outside the event's fields: as in Unity, a copy of the event
        // (Instantiate clones a component's serialized fields) starts without them.
        private static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> s_Calls = new();

        internal void AddCall(Delegate call) => s_Calls.GetOrCreateValue(this).Add(call);
        internal void RemoveCall(Delegate call) { if (s_Calls.TryGetValue(this, out var l)) l.RemoveAll(d => d.Equals(call)); }
        // Listeners added or removed while invoking take effect on the next Invoke.
        internal Delegate[] Calls => s_Calls.TryGetValue(this, out var l) ? l.ToArray() : Array.Empty<Delegate>();

        public void RemoveAllListeners() { if (s_Calls.TryGetValue(this, out var l)) l.Clear(); }
        public int GetPersistentEventCount() => 0;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke()
        {
            foreach (UnityAction call in Calls) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls) call(arg0);
        }
    }
}
