// Stand-in for the Unity engine: UnityEngine.Events, events holding runtime listeners.
// Invoke calls a snapshot of the listeners taken when it starts, so listeners added or removed
// while an event runs take effect from the next Invoke on, as the engine does.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum PersistentListenerMode
    {
        EventDefined,
        Void,
        Object,
        Int,
        Float,
        String,
        Bool
    }

    public enum UnityEventCallState
    {
        Off,
        EditorAndRuntime,
        RuntimeOnly
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> _listeners = new List<Delegate>();
        private Delegate[] _snapshot;

        // Inspector (persistent) listeners do not exist outside the editor's scenes.
        public int GetPersistentEventCount() => 0;

        public string GetPersistentMethodName(int index) => string.Empty;

        public Object GetPersistentTarget(int index) => null;

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
        }

        /// <summary>The number of listeners added at run time (not an engine member; for hosts and tests).</summary>
        public int listenerCount
        {
            get
            {
                lock (_listeners)
                {
                    return _listeners.Count;
                }
            }
        }

        public void RemoveAllListeners()
        {
            lock (_listeners)
            {
                _listeners.Clear();
                _snapshot = null;
            }
        }

        protected void AddDelegate(Delegate listener)
        {
            if (listener == null)
            {
                return;
            }

            lock (_listeners)
            {
                _listeners.Add(listener);
                _snapshot = null;
            }
        }

        // Removes every listener with the same target and method, as the engine does.
        protected void RemoveDelegate(Delegate listener)
        {
            // A null listener is ignored in this stub, unlike Unity, whose RemoveListener reads
            // the delegate's Target and Method first and so throws NullReferenceException on null.
            if (listener == null)
            {
                return;
            }

            lock (_listeners)
            {
                if (_listeners.RemoveAll(l => l.Target == listener.Target && l.Method == listener.Method) > 0)
                {
                    _snapshot = null;
                }
            }
        }

        protected Delegate[] PrepareInvoke()
        {
            lock (_listeners)
            {
                if (_snapshot == null)
                {
                    _snapshot = _listeners.ToArray();
                }

                return _snapshot;
            }
        }

        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);

        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke()
        {
            foreach (var call in PrepareInvoke())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in PrepareInvoke())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var call in PrepareInvoke())
            {
                ((UnityAction<T0, T1>)call)(arg0, arg1);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var call in PrepareInvoke())
            {
                ((UnityAction<T0, T1, T2>)call)(arg0, arg1, arg2);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (var call in PrepareInvoke())
            {
                ((UnityAction<T0, T1, T2, T3>)call)(arg0, arg1, arg2, arg3);
            }
        }
    }
}
