// Stand-in for the Allen-Bradley helper program (fio-allenbradley -iid:<guid> [-rate:ms] [-debug]), which the
// Allen-Bradley drivers start and which talks to the PLCs for them. It opens the RPC library's link named after the
// instance id (FastRPC's Wire.cs) to any number of clients and answers their Connect, ReadWrite, Disconnect and
// Shutdown requests from simulated PLCs: tag tables kept in this program, one per address (TagPlc.cs). It reaches
// no PLC. It ends after answering Shutdown, or when the program that started it ends.
using System;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using FastRPC;

static class Program
{
    static int Main(string[] args)
    {
        string iid = args.FirstOrDefault(a => a.StartsWith("-iid:"))?.Substring(5);
        if (!Guid.TryParse(iid, out Guid id))
        {
            Console.Error.WriteLine("usage: fio-allenbradley -iid:<guid> [-rate:<ms>] [-debug]");
            return 2;
        }

        ParentWatch.Start();

        while (true)
        {
            var pipe = new NamedPipeServerStream(Wire.PipeName(id), PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
            pipe.WaitForConnection();
            var session = new Thread(() => Serve(pipe));
            session.IsBackground = true;
            session.Start();
        }
    }

    static void Serve(NamedPipeServerStream pipe)
    {
        var session = new TagPlcSession();
        using (pipe)
        {
            byte[] frame;
            while ((frame = Wire.ReadFrame(pipe)) != null)
            {
                Message request = Message.FromBytes(frame);
                Wire.WriteFrame(pipe, session.Answer(request).ToBytes());
                if (request.Name == "Shutdown")
                    Environment.Exit(0);
            }
        }
    }
}
