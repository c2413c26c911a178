// Stand-in for the Unity engine (not a part of the program): UnityEvent and UnityAction.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> oyentes = new List<Delegate>();

        /// <summary>
        /// Clears every listener; Unity's version removes only listeners added from script and
        /// keeps persistent ones.
        /// </summary>
        public void RemoveAllListeners() => oyentes.Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => oyentes.Add(call);
        public void RemoveListener(UnityAction call) => oyentes.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction oyente in oyentes.ToArray()) oyente();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => oyentes.Add(call);
        public void RemoveListener(UnityAction<T0> call) => oyentes.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> oyente in oyentes.ToArray()) oyente(arg0);
        }
    }
}
