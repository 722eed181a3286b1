/*
 * Static helpers for driver code. They map values linearly between ranges, including scaling to
 * and from a fixed analog integer scale. They also read and write single bits in byte arrays,
 * resize arrays while keeping the leading elements, and reinterpret the raw 32-bit patterns of
 * float, int and uint.
 */
using UnityEngine;

public static class DriverUtils
{
    // Bellow values are set to what the Siemens PLCs interprets as 100% and Analog 0%
    private const short StandardSymmetricMinRange = -27648;
    private const short StandardNonSymmetricMinRange = 0;
    private const short StandardMaxRange = 27648;
    
    /// <summary>
    /// Maps x from the span x0..x1 onto y0..y1 without clamping. If x0 equals x1, the float
    /// division gives infinity or NaN instead of throwing.
    /// </summary>
    public static float Linear(float x, float x0, float x1, float y0, float y1)
    {
        return y0 + (x - x0) * (y1 - y0) / (x1 - x0);
    }
    
    // Standardization to what is expected on some states
    public static short StandardizeAnalogValue(float value, float minRange, float maxRange, bool symmetrical)
    {
        // Example: value 5 in range 0..10, non-symmetrical, gives 0 + 27648 * 5 / 10 = 13824.
        // Symmetrical, value 0 in -10..10 gives -27648 + 55296 * 10 / 20 = 0. Values outside the
        // range are not clamped before the cast.
        float minStandardRange = symmetrical ? StandardSymmetricMinRange : StandardNonSymmetricMinRange;
        return (short)Mathf.Round(LinearizedValue(value, minRange, maxRange, minStandardRange, StandardMaxRange));
    }    
    public static float DestandardizeAnalogValue(short value, float minRange, float maxRange, bool symmetrical)
    {
        float minStandardRange = symmetrical ? StandardSymmetricMinRange : StandardNonSymmetricMinRange;
        return LinearizedValue(value, minStandardRange, StandardMaxRange, minRange, maxRange);
    }

    public static float LinearizedValue(float value, float inMinRange, float inMaxRange, float outMinRange, float outMaxRange)
    {
        return outMinRange + (outMaxRange - outMinRange) * (value - inMinRange) / (inMaxRange - inMinRange);
    }

    public static bool GetBit(int bitNum, byte[] data)
    {
        // Bits are counted from the least significant bit of data[0], so bitNum 10 reads byte 1
        // with mask 0x04.
        return System.Convert.ToBoolean((data[bitNum / 8] & (byte)(1 << (bitNum % 8))));
    }

    public static byte[] SetBit(int bitNum, bool value, byte[] data)
    {
        if(value)
        {
            // Changes data in place; the returned reference is the same array that was passed in.
            data[bitNum / 8] |= (byte)(1 << (bitNum % 8));
        }
        else
        {
            data[bitNum / 8] &= (byte)~(1 << (bitNum % 8));
        }
        return data;
    }

    public static T[] ResizeArray<T>(T[] a, int newLength)
    {
        if (newLength < 0)
        {
            Debug.Log(string.Format("Attemp to resize array to {0}", newLength));
            // A negative length is logged and replaced by the current length, so a same-size copy
            // is still returned.
            newLength = a.Length;
        }

        T[] newArr = new T[newLength];
        System.Array.Copy(a, newArr, System.Math.Min(a.Length, newArr.Length));
        return newArr;
    }

    public static int FloatToIntBitWise(float val)
    {
        // Reinterprets the bits without numeric conversion; for example 1.0f gives 1065353216.
        return System.BitConverter.ToInt32(System.BitConverter.GetBytes(val), 0);
    }

    public static float IntToFloatBitWise(int val)
    {
        return System.BitConverter.ToSingle(System.BitConverter.GetBytes(val), 0);
    }
    
    public static int UintToIntBitWise(uint val)
    {
        return System.BitConverter.ToInt32(System.BitConverter.GetBytes(val), 0);
    }

    public static uint IntToUintBitWise(int val)
    {
        return System.BitConverter.ToUInt32(System.BitConverter.GetBytes(val), 0);
    }
}
