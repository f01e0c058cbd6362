using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Netrunner.Client
{
    /// <summary>
    /// Connection to a game server over TCP. The JSON the client sends is indented, so a message
    /// cannot end at a newline: each message goes as a 4-byte big-endian length followed by that many
    /// bytes of UTF-8 text. Connected and ConnectFailed fire on a worker thread.
    /// </summary>
    public class NetworkClient : IClientConnection
    {
        public event Action Connected;
        public event Action ConnectFailed;

        private TcpClient mClient;
        private NetworkStream mStream;
        private readonly List<string> mReceived = new List<string>();
        private readonly object mLock = new object();

        public void DirectConnectNonBlocking(string host, int port)
        {
            mClient = new TcpClient();
            // Run wraps the start of the connection too, so a host that cannot even be tried (an
            // empty one throws at once) fails the task like a refused connection.
            Task.Run(() => mClient.ConnectAsync(host, port)).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    ConnectFailed?.Invoke();
                    return;
                }

                mStream = mClient.GetStream();
                Connected?.Invoke();
                new Thread(ReceiveLoop) { IsBackground = true }.Start();
            });
        }

        private void ReceiveLoop()
        {
            try
            {
                while (true)
                {
                    var message = ReadMessage(mStream);
                    lock (mLock)
                    {
                        mReceived.Add(message);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The server closed the connection, or Disconnect did.
            }
        }

        public void Send(string str)
        {
            WriteMessage(mStream, str);
        }

        public List<string> RetrieveMessages()
        {
            lock (mLock)
            {
                var messages = mReceived.ToList();
                mReceived.Clear();
                return messages;
            }
        }

        public bool IsConnected()
        {
            return mClient != null && mClient.Connected;
        }

        public void Disconnect()
        {
            mClient?.Close();
        }

        /// <summary>
        /// Writes one message in the framing above; the server uses the same two methods.
        /// </summary>
        public static void WriteMessage(Stream stream, string message)
        {
            var payload = Encoding.UTF8.GetBytes(message);
            var frame = new byte[4 + payload.Length];
            BinaryPrimitives.WriteInt32BigEndian(frame, payload.Length);
            payload.CopyTo(frame, 4);
            lock (stream)
            {
                stream.Write(frame, 0, frame.Length);
            }
        }

        /// <summary>
        /// Reads one whole message, however the bytes were split over reads. Throws
        /// EndOfStreamException when the stream ends.
        /// </summary>
        public static string ReadMessage(Stream stream)
        {
            var header = new byte[4];
            stream.ReadExactly(header, 0, 4);
            var payload = new byte[BinaryPrimitives.ReadInt32BigEndian(header)];
            stream.ReadExactly(payload, 0, payload.Length);
            return Encoding.UTF8.GetString(payload);
        }
    }
}
