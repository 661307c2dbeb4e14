/*
 * Accepts TCP connections on a background thread and starts one thread per connection. Each
 * connection thread reads until the peer closes, deserializes the bytes as a string dictionary and
 * raises OnReceive. Message boundaries depend on the sender closing the connection after writing,
 * as ValderoTcpClient does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Valdero {
    public class ValderoTcpListener {
        public ValderoTcpListener(IPEndPoint endPoint) {
            listener = new TcpListener(endPoint);
        }

        public void Start() {
            // Start returns immediately, and the listener binds on the new thread, so binding
            // errors surface there rather than to the caller.
            Thread thread = new Thread(new ThreadStart(this.StartListener));
            thread.Start();
        }

        public void Stop() {
            this.listen = false;
            // Stopping the listener makes a blocked AcceptTcpClient throw a SocketException, which
            // ends the accept loop.
            listener.Stop();
        }

        private void StartListener() {
            this.listener.Start();
            this.listen = true;
            while (this.listen) {
                TcpClient tcpClient;
                try {
                    tcpClient = this.listener.AcceptTcpClient();
                } catch (SocketException) {
                    // Stop closes the listener, which ends a pending accept.
                    break;
                }
                Thread internalThread = new Thread(new ParameterizedThreadStart(this.MessageHandler));
                internalThread.Start(tcpClient);
            }
        }

        private void MessageHandler(object param) {
            TcpClient tcpClient = (TcpClient) param;
            byte[] buffer = new byte[ReceiveBufferSize];

            NetworkStream netStream = tcpClient.GetStream();
            MemoryStream memoryStream = new MemoryStream();
            int bytesRead = -1;
            // Read returns 0 only once the peer closes, so all chunks of up to 4096 bytes are
            // gathered into one message.
            while ((bytesRead = netStream.Read(buffer, 0, buffer.Length)) != 0) {
                if (bytesRead > 0) {
                    memoryStream.Write(buffer, 0, bytesRead);
                }
            }
            tcpClient.Close();

            byte[] message = memoryStream.ToArray();
            IDictionary<string, string> properties = (IDictionary<string, string>) (IOUtil.Deserialize(message));

            // Raised on the per-connection thread, so handlers can run concurrently for different
            // connections.
            OnReceive(this, new MessageArgs(properties));
        }

        private const int ReceiveBufferSize = 4096;
        private bool listen;
        private TcpListener listener;
        public event EventHandler<MessageArgs> OnReceive;
    }
}
