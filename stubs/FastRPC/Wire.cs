// Stand-in for the RPC library's link between a client and its helper program: a named pipe named after the helper
// program's instance id (the id the driver hands it on its command line), over which each message travels as one
// frame: its length, then its bytes.
using System;
using System.IO;

namespace FastRPC
{
    internal static class Wire
    {
        internal static string PipeName(Guid iid) => "fastrpc-" + iid.ToString("N");

        internal static void WriteFrame(Stream stream, byte[] frame)
        {
            stream.Write(BitConverter.GetBytes(frame.Length), 0, 4);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>The next frame; null once the other side has closed the link.</summary>
        internal static byte[] ReadFrame(Stream stream)
        {
            byte[] length = new byte[4];
            if (!ReadAll(stream, length))
                return null;
            byte[] frame = new byte[BitConverter.ToInt32(length, 0)];
            return ReadAll(stream, frame) ? frame : null;
        }

        static bool ReadAll(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }
    }
}
