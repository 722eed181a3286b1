namespace Siemens_TCP
{
    public static class BitHelper
    {
        /// <summary>
        /// Get the value of a bit in a byte.
        /// b = 10100100, bit 0 = false, bit 1 = false, bit 2 = true, bit 3 = false, bit 4 = false, bit 5 = true, bit 6 = false, bit 7 = true
        /// </summary>
        /// <param name="b">A byte.</param>
        /// <param name="bit">The bit number, starting from 0</param>
        public static bool GetBit(byte b, int bit)
        {
            return (b & (1 << bit)) != 0;
        }

        public static void SetBit(ref byte b, int bit)
        {
            b = (byte)(b | (1 << bit));
        }

        public static void ClearBit(ref byte b, int bit)
        {
            // Bit 2 gives the mask 11111011, so 10100100 becomes 10100000.
            b = (byte)(b & (byte)~(1 << bit));
        }
    }
}
