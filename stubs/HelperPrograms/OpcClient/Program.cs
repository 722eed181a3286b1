// Stand-in for the OPC client host (fio-opcclient --port N [--debug]), the helper program that the OPC client driver
// starts and reaches over gRPC: it serves the host's service (001_FactoryIO/Protos) on 127.0.0.1:N, answering from
// one simulated OPC DA server (SimulatedDAServer.cs) in place of the OPC DA servers it would reach through COM. It
// ends when the program that started it ends.
using System;
using System.Threading;
using FactoryIO.RPC.OpcClient;
using Grpc.Core;

static class Program
{
    static int Main(string[] args)
    {
        int at = Array.IndexOf(args, "--port");
        if (at < 0 || at + 1 >= args.Length || !int.TryParse(args[at + 1], out int port))
        {
            Console.Error.WriteLine("usage: fio-opcclient --port <port> [--debug]");
            return 2;
        }

        ParentWatch.Start();

        var server = new Server
        {
            Services = { OpcClient.BindService(new SimulatedDAServer()) },
            Ports = { new ServerPort("127.0.0.1", port, ServerCredentials.Insecure) }
        };
        server.Start();

        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
