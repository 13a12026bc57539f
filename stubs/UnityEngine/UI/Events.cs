// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityEvent<T...>, UnityAction): runtime listeners
// plus persistent listeners (target object + method name, as a prefab names them) called by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// Mimics UnityEvent with two kinds of listener: runtime listeners kept in a list per instance,
    /// and persistent calls (a target plus a method name, with one optional fixed argument) that
    /// are found and invoked by reflection. Persistent calls run first. Both lists are copied
    /// before invoking, so a listener may change them during the call.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
        public bool hasArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        private List<PersistentCall> Calls => m_PersistentCalls ??= new List<PersistentCall>();

        public int GetPersistentEventCount() => Calls.Count;
        public Object GetPersistentTarget(int index) => Calls[index].target;
        public string GetPersistentMethodName(int index) => Calls[index].methodName;

        // Stand-in's own: what a prefab names in the inspector (target component or GameObject, method name,
        // and optionally one fixed argument). Called by reflection, after the runtime listeners' order of Unity:
        // persistent ones first.
        public void AddPersistentListener(Object target, string methodName)
        {
            Calls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            Calls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = true });
        }

        public void RemovePersistentListeners() => Calls.Clear();

        public abstract void RemoveAllListeners();

        protected void InvokePersistent(object[] eventArgs)
        {
            foreach (var call in Calls.ToArray())
            {
                if (call.target == null || string.IsNullOrEmpty(call.methodName))
                    continue;
                object[] args = call.hasArgument ? new[] { call.argument } : eventArgs;
                MethodInfo method = FindMethod(call.target.GetType(), call.methodName, args);
                if (method == null && !call.hasArgument)
                {
                    args = new object[0];
                    method = FindMethod(call.target.GetType(), call.methodName, args);
                }
                // Unity skips a persistent call whose method is not found; here it throws. The
                // method is chosen by trying the event's arguments and then no arguments, where
                // Unity stores a fixed call mode for each call.
                if (method == null)
                    throw new MissingMethodException(call.target.GetType().Name, call.methodName);
                try { method.Invoke(call.target, args); }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        private static MethodInfo FindMethod(Type type, string name, object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (; type != null; type = type.BaseType)
            {
                foreach (var m in type.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    if (ps.Length != args.Length) continue;
                    bool fits = true;
                    for (int i = 0; i < ps.Length && fits; i++)
                        fits = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                    if (fits) return m;
                }
            }
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] private List<UnityAction> _listeners;
        private List<UnityAction> Listeners => _listeners ??= new List<UnityAction>();
        public void AddListener(UnityAction call) => Listeners.Add(call);
        public void RemoveListener(UnityAction call) => Listeners.Remove(call);
        public override void RemoveAllListeners() => Listeners.Clear();
        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (var l in Listeners.ToArray()) l();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] private List<UnityAction<T0>> _listeners;
        private List<UnityAction<T0>> Listeners => _listeners ??= new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => Listeners.Remove(call);
        public override void RemoveAllListeners() => Listeners.Clear();
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var l in Listeners.ToArray()) l(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        [NonSerialized] private List<UnityAction<T0, T1>> _listeners;
        private List<UnityAction<T0, T1>> Listeners => _listeners ??= new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) => Listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Listeners.Remove(call);
        public override void RemoveAllListeners() => Listeners.Clear();
        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(new object[] { arg0, arg1 });
            foreach (var l in Listeners.ToArray()) l(arg0, arg1);
        }
    }
}
