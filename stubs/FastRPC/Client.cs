// Stand-in for the RPC library's client of the helper program (the Allen-Bradley link). No helper program is
// reached: the requests are answered in-process by AllenBradleySimulation (the tag tables of simulated PLCs). As
// with a real link, the replies are handed to OnMessageReceived from Update, on the caller's thread.
using System;
using System.Collections.Generic;

namespace FastRPC
{
    public class Client : IDisposable
    {
        readonly Queue<Message> _replies = new Queue<Message>();
        readonly AllenBradleySimulation.Session _session = new AllenBradleySimulation.Session();
        bool _running = true;

        public Client(Guid iid)
        {
            Iid = iid;
        }

        public Guid Iid { get; }

        public event Action<Message> OnMessageReceived;

        /// <summary>False once the server was shut down or the client disposed.</summary>
        public bool IsServerRunning => _running;

        /// <summary>A request is in flight; requests are answered at once here, so never between calls.</summary>
        public bool IsBusy { get; private set; }

        /// <summary>Cancelling completes at once here.</summary>
        public bool Cancelling => false;

        public void Send(Message request)
        {
            if (!_running)
            {
                lock (_replies)
                    _replies.Enqueue(null);
                return;
            }

            IsBusy = true;
            Message reply = _session.Answer(request.Snapshot());
            lock (_replies)
                _replies.Enqueue(reply);
            IsBusy = false;
        }

        /// <summary>Hands the replies received so far to OnMessageReceived (null = the server did not answer).</summary>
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
                // The helper program ends once its shutdown answer has been handed over.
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
            lock (_replies)
                _replies.Clear();
        }
    }
}
