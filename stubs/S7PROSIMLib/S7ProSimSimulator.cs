// Stand-in only (no such type in S7PROSIMLib): the one simulated PLC that S7ProSimClass talks to. A test plays the
// PLC with it: it reads the input image the driver wrote and writes the output image the driver reads (byte n =
// IBn / QBn, words and double words high byte first). Lock an image while touching several bytes that belong
// together.
namespace S7PROSIMLib
{
    public static class S7ProSimSimulator
    {
        public const int ImageSize = 65536;

        /// <summary>Input image (I area), written by the driver.</summary>
        public static byte[] Inputs { get; } = new byte[ImageSize];

        /// <summary>Output image (Q area), read by the driver.</summary>
        public static byte[] Outputs { get; } = new byte[ImageSize];

        /// <summary>What GetState answers; the driver treats "RUN", "RUN_P" and "STOP" as a live link.</summary>
        public static string State { get; set; } = "RUN";

        /// <summary>The scan mode the driver last set.</summary>
        public static ScanModeConstants ScanMode { get; internal set; }

        /// <summary>Clears both images and sets the state back to "RUN".</summary>
        public static void Reset()
        {
            lock (Inputs)
                System.Array.Clear(Inputs);
            lock (Outputs)
                System.Array.Clear(Outputs);
            State = "RUN";
        }
    }
}
