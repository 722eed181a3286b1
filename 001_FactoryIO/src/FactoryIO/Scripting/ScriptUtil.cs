/*
 * Converts values between C# and IronPython: C# value tuples and Unity vectors become PythonTuple
 * objects, and PythonTuple objects become C# tuples or vectors. The two directions mirror each
 * other, so element i of the PythonTuple holds tuple item i+1 or the i-th vector component (x, y,
 * z). Every method is a stateless extension method.
 */
using System;
using System.Text;
using IronPython.Runtime;
using UnityEngine;

namespace FactoryIO.Scripting
{
    public static class ScriptUtil
    {

        /// <summary>
        /// Each ToPy overload puts the items into an object array in order, with Item1 at index 0,
        /// and wraps that array in a PythonTuple.
        /// </summary>
        public static PythonTuple ToPy<T0, T1>(this ValueTuple<T0, T1> tuple)
        {
            return new PythonTuple(new object[] { tuple.Item1, tuple.Item2 });
        }

        public static PythonTuple ToPy<T0, T1, T2>(this ValueTuple<T0, T1, T2> tuple)
        {
            return new PythonTuple(new object[] { tuple.Item1, tuple.Item2, tuple.Item3 });
        }

        public static PythonTuple ToPy<T0, T1, T2, T3>(this ValueTuple<T0, T1, T2, T3> tuple)
        {
            return new PythonTuple(new object[] { tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4 });
        }

        /// <summary>
        /// Each ToCs overload reads only indices 0..N-1 and converts each element with
        /// Converter.Convert to the requested type. Extra elements are ignored: a Python tuple (1,
        /// 2, 3) read through ToCs&lt;int, int&gt; yields (1, 2). A tuple with fewer than N
        /// elements fails at the indexer.
        /// </summary>
        public static (T0, T1) ToCs<T0, T1>(this PythonTuple tuple)
        {
            return (Converter.Convert<T0>(tuple[0]), Converter.Convert<T1>(tuple[1]));
        }

        public static (T0, T1, T2) ToCs<T0, T1, T2>(this PythonTuple tuple)
        {
            return (Converter.Convert<T0>(tuple[0]), Converter.Convert<T1>(tuple[1]), Converter.Convert<T2>(tuple[2]));
        }

        public static (T0, T1, T2, T3) ToCs<T0, T1, T2, T3>(this PythonTuple tuple)
        {
            return (Converter.Convert<T0>(tuple[0]), Converter.Convert<T1>(tuple[1]), Converter.Convert<T2>(tuple[2]), Converter.Convert<T3>(tuple[3]));
        }

        /// <summary>
        /// The float components are boxed as they are, so the tuple holds floats in x, y order.
        /// </summary>
        public static PythonTuple ToPy(this Vector2 v)
        {
            return new PythonTuple(new object[] { v.x, v.y });
        }

        public static PythonTuple ToPy(this Vector3 v)
        {
            return new PythonTuple(new object[] { v.x, v.y, v.z });
        }

        /// <summary>
        /// ToV2 reverses ToPy(Vector2). It converts element 0 to x and element 1 to y as floats,
        /// and ignores any further elements.
        /// </summary>
        public static Vector2 ToV2(this PythonTuple tuple)
        {
            return new Vector2(Converter.Convert<float>(tuple[0]), Converter.Convert<float>(tuple[1]));
        }

        public static Vector3 ToV3(this PythonTuple tuple)
        {
            return new Vector3(Converter.Convert<float>(tuple[0]), Converter.Convert<float>(tuple[1]), Converter.Convert<float>(tuple[2]));
        }

        /// <summary>
        /// The int components are boxed as they are, so the tuple holds ints rather than floats.
        /// </summary>
        public static PythonTuple ToPy(this Vector2Int v)
        {
            return new PythonTuple(new object[] { v.x, v.y });
        }

        public static PythonTuple ToPy(this Vector3Int v)
        {
            return new PythonTuple(new object[] { v.x, v.y, v.z });
        }

        /// <summary>
        /// ToV2i reverses ToPy(Vector2Int). Each element goes through Converter.Convert&lt;int&gt;,
        /// not Convert&lt;float&gt;.
        /// </summary>
        public static Vector2Int ToV2i(this PythonTuple tuple)
        {
            return new Vector2Int(Converter.Convert<int>(tuple[0]), Converter.Convert<int>(tuple[1]));
        }

        public static Vector3Int ToV3i(this PythonTuple tuple)
        {
            return new Vector3Int(Converter.Convert<int>(tuple[0]), Converter.Convert<int>(tuple[1]), Converter.Convert<int>(tuple[2]));
        }
    }
}
