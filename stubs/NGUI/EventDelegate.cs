// Stand-in for NGUI's EventDelegate: a callback held either as a delegate or as a component and a method
// name (called by reflection, with its parameters read from objects or their fields), and the list helpers
// the widgets use to fire their events.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [Serializable]
    public class Parameter
    {
        public UnityEngine.Object obj;
        public string field;

        // The object itself when field is empty or "this", else the value of its field or property of that name.
        public object value
        {
            get
            {
                if (obj == null) return null;
                if (string.IsNullOrEmpty(this.field) || this.field == "this") return obj;
                Type type = obj.GetType();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                FieldInfo f = type.GetField(this.field, flags);
                if (f != null) return f.GetValue(obj);
                PropertyInfo p = type.GetProperty(this.field, flags);
                return p?.GetValue(obj);
            }
        }
    }

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    [SerializeField] Parameter[] mParameters;
    Callback mCallback;

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
        MethodInfo method = FindMethod();
        int count = method != null ? method.GetParameters().Length : 0;
        mParameters = new Parameter[count];
        for (int i = 0; i < count; i++) mParameters[i] = new Parameter();
    }

    EventDelegate() { }

    public Parameter[] parameters => mParameters ?? (mParameters = new Parameter[0]);

    MethodInfo FindMethod()
    {
        if ((object)mTarget == null || string.IsNullOrEmpty(mMethodName)) return null;
        for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
        {
            MethodInfo m = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (m != null) return m;
        }
        return null;
    }

    bool Matches(Callback callback) => mCallback != null && mCallback.Equals(callback);

    internal bool Execute()
    {
        if (mCallback != null)
        {
            mCallback();
            return true;
        }
        if (!mTarget) return false;
        MethodInfo method = FindMethod();
        if (method == null)
        {
            Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
            return false;
        }
        object[] args = null;
        ParameterInfo[] info = method.GetParameters();
        if (info.Length > 0)
        {
            args = new object[info.Length];
            for (int i = 0; i < info.Length; i++) args[i] = i < parameters.Length ? parameters[i].value : null;
        }
        try
        {
            method.Invoke(mTarget, args);
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException ?? e;
        }
        return true;
    }

    // Runs every delegate of the list in order; the list may change while it runs.
    internal static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate del in list.ToArray())
            if (del != null) del.Execute();
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        foreach (EventDelegate del in list)
            if (del != null && del.Matches(callback)) return del;
        var added = new EventDelegate(callback);
        list.Add(added);
        return added;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        int index = list.FindIndex(del => del != null && del.Matches(callback));
        if (index < 0) return false;
        list.RemoveAt(index);
        return true;
    }
}
