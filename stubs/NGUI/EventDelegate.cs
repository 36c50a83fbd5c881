// Stand-in for NGUI's EventDelegate (the library is not available): a callback, or a target
// MonoBehaviour with the name of a parameterless method on it; lists of them run in order.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    /// <summary>Removed from its list once it has run there.</summary>
    internal bool oneShot;

    Callback mCallback;
    MonoBehaviour mTarget;
    string mMethodName;

    public EventDelegate()
    {
    }

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
    }

    /// <summary>Runs the callback, or the named method of the target. False when there is nothing to run.</summary>
    public bool Execute()
    {
        if (mCallback != null)
        {
            mCallback();
            return true;
        }
        if (mTarget == null || string.IsNullOrEmpty(mMethodName))
            return false;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
        {
            MethodInfo method = t.GetMethod(mMethodName, flags | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (method != null)
            {
                try
                {
                    method.Invoke(mTarget, null);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
                return true;
            }
        }
        Debug.LogError("EventDelegate: " + mTarget.GetType() + " has no method " + mMethodName + "()");
        return false;
    }

    /// <summary>Runs every delegate of the list, in order. The list may change while it runs;
    /// the delegates that were in it when it started run. One-shot delegates leave the list.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
            return;
        foreach (EventDelegate del in list.ToArray())
        {
            if (del == null)
                continue;
            try
            {
                del.Execute();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            if (del.oneShot)
                list.Remove(del);
        }
    }

    /// <summary>Adds the callback unless the list already holds the same one.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback) => Add(list, callback, false);

    /// <summary>Adds the callback unless the list already holds the same one; a one-shot callback
    /// leaves the list once it has run.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null)
            return null;
        foreach (EventDelegate del in list)
        {
            if (del != null && del.mCallback != null && del.mCallback.Equals(callback))
                return del;
        }
        var added = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(added);
        return added;
    }

    /// <summary>Adds the delegate unless the list already holds it.</summary>
    public static void Add(List<EventDelegate> list, EventDelegate ev)
    {
        if (list == null || ev == null || list.Contains(ev))
            return;
        list.Add(ev);
    }
}
