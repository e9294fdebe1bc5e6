// Stand-in for UnityEngine.Events (UnityAction delegates, UnityEvent with runtime listeners only).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Holds the listeners; an Invoke calls the ones present when it starts.</summary>
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Calls = new List<Delegate>();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_Calls.Add(call);

        // Unity removes every listener with the same target and method.
        public void RemoveListener(UnityAction call) => m_Calls.RemoveAll(c => c.Equals(call));

        public void Invoke()
        {
            foreach (Delegate call in m_Calls.ToArray())
                ((UnityAction)call)();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in m_Calls.ToArray())
                ((UnityAction<T0>)call)(arg0);
        }
    }
}
