// Stand-in for the smaller engine namespaces that the project's files import: UnityEngine.Events,
// UnityEngine.Assertions, UnityEngine.Serialization, AOT and Unity.Collections.LowLevel.Unsafe. Only what the files
// name is here; UnsafeUtility.MemCmp compares memory for real.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.Assertions
{
    /// <summary>The engine's assertions; none is called by the project's files.</summary>
    public static class Assert { }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace AOT
{
    /// <summary>Marks a method that native code calls back; nothing is needed for that on .NET.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        /// <summary>Compares size bytes: 0 when equal, else the sign of the first differing byte's difference.</summary>
        public static int MemCmp(void* ptr1, void* ptr2, long size)
        {
            var a = new ReadOnlySpan<byte>(ptr1, checked((int)size));
            var b = new ReadOnlySpan<byte>(ptr2, checked((int)size));
            return Math.Sign(a.SequenceCompareTo(b));
        }
    }
}
