/*
 * Sends a string dictionary to a fixed endpoint as one serialized payload, opening a new TCP
 * connection for each Send and closing it afterwards.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Valdero {
    public class ValderoTcpClient {
        public ValderoTcpClient(IPEndPoint remoteEndPoint) {
            this.remoteEndPoint = remoteEndPoint;
            tcpClient = new TcpClient();
        }

        public void Send(IDictionary<string, string> properties) {
            try {
                tcpClient.Connect(remoteEndPoint);
                byte[] data = IOUtil.Serialize(properties);
                NetworkStream netStream = tcpClient.GetStream();
                netStream.Write(data, 0, data.Length);
            } finally {
                if (tcpClient.Connected) {
                    // Closing ends the stream, which the listener's read loop takes as the end of
                    // the message. A closed TcpClient cannot be connected again, so a fresh one is
                    // created for the next Send.
                    tcpClient.Close();
                    tcpClient = new TcpClient();
                }
            }
        }

        private IPEndPoint remoteEndPoint;
        private TcpClient tcpClient;
    }
}
