// Stand-in for the Unity engine (UnityEngine.Events): UnityAction delegates and UnityEvent with runtime and persistent listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // A listener set up as in a scene: a method of a target object, called by reflection, with an
    // optional fixed argument. Instantiate points targets inside the cloned hierarchy at the clones.
    [Serializable]
    class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
    }

    public abstract class UnityEventBase
    {
        List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // Host-facing: the target's public or private method with 0 or 1 parameter.
        public void AddPersistentListener(Object target, string methodName, object argument = null) =>
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });

        protected void InvokePersistent(object[] dynamicArgs)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (call.target == null) continue;
                MethodInfo method = null;
                for (var t = call.target.GetType(); t != null && method == null; t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == call.methodName && m.GetParameters().Length <= 1
                            && (m.GetParameters().Length == 0) == (call.argument == null && dynamicArgs.Length == 0)) { method = m; break; }
                // A method without a parameter listens to any event, as a static call does in Unity.
                method = method ?? call.target.GetType().GetMethod(call.methodName, Type.EmptyTypes);
                if (method == null) { Debug.LogError("Missing method " + call.methodName + " on " + call.target); continue; }
                var ps = method.GetParameters();
                object[] args = ps.Length == 0 ? null
                    : new[] { call.argument != null ? Convert(call.argument, ps[0].ParameterType) : dynamicArgs[0] };
                try { method.Invoke(call.target, args); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            }
        }

        static object Convert(object v, Type to) =>
            to.IsInstanceOfType(v) ? v : to.IsEnum ? Enum.ToObject(to, v) : System.Convert.ChangeType(v, to, System.Globalization.CultureInfo.InvariantCulture);
    }

    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (var c in calls.ToArray()) c();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var c in calls.ToArray()) c(arg0);
        }
    }
}
