// Stand-in for the RPC library's client of a helper program (the Allen-Bradley link): it reaches the helper program
// started with the same instance id through the link of Wire.cs, one request and its reply at a time, on a worker
// thread. As with the real link, the replies are handed to OnMessageReceived from Update, on the caller's thread; a
// null message tells that the helper program did not answer (not there, or gone).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace FastRPC
{
    public class Client : IDisposable
    {
        /// <summary>How long a request waits for the helper program to open its end of the link.</summary>
        const int ConnectTimeout = 10000;

        readonly NamedPipeClientStream _pipe;
        readonly object _link = new object();
        readonly Queue<Message> _replies = new Queue<Message>();
        int _pending;
        volatile bool _running = true;

        public Client(Guid iid)
        {
            _pipe = new NamedPipeClientStream(".", Wire.PipeName(iid), PipeDirection.InOut);
        }

        public event Action<Message> OnMessageReceived;

        /// <summary>False once the helper program has shut down or stopped answering, or the client was disposed.</summary>
        public bool IsServerRunning => _running;

        /// <summary>A request has not had its reply yet.</summary>
        public bool IsBusy => Volatile.Read(ref _pending) > 0;

        /// <summary>Cancelling drops the replies at once, so it is never under way.</summary>
        public bool Cancelling => false;

        /// <summary>Sends the request as it is now; its reply comes through Update.</summary>
        public void Send(Message request)
        {
            byte[] frame = request.ToBytes();
            Interlocked.Increment(ref _pending);
            Task.Run(() =>
            {
                Message reply = Exchange(frame);
                lock (_replies)
                    _replies.Enqueue(reply);
                Interlocked.Decrement(ref _pending);
            });
        }

        Message Exchange(byte[] frame)
        {
            lock (_link)
            {
                if (!_running)
                    return null;
                try
                {
                    if (!_pipe.IsConnected)
                        _pipe.Connect(ConnectTimeout);
                    Wire.WriteFrame(_pipe, frame);
                    byte[] reply = Wire.ReadFrame(_pipe);
                    if (reply != null)
                        return Message.FromBytes(reply);
                }
                catch (Exception e) when (e is IOException || e is TimeoutException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                }
                _running = false;
                return null;
            }
        }

        /// <summary>Hands the replies received so far to OnMessageReceived.</summary>
        public void Update()
        {
            while (true)
            {
                Message reply;
                lock (_replies)
                {
                    if (_replies.Count == 0)
                        return;
                    reply = _replies.Dequeue();
                }
                // The helper program ends once it has answered a shutdown.
                if (reply != null && reply.Name == "Shutdown")
                    _running = false;
                OnMessageReceived?.Invoke(reply);
            }
        }

        /// <summary>Drops the replies not yet handed over.</summary>
        public void Cancel()
        {
            lock (_replies)
                _replies.Clear();
        }

        public void Dispose()
        {
            _running = false;
            _pipe.Dispose();
            Cancel();
        }
    }
}
