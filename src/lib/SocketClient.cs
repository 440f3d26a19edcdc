/*
 * Opens a TCP connection, writes one UTF-8 message, and collects the reply until the server closes
 * its side, storing it in response. Each failure is printed to the console and rethrown, so a
 * caller gets either a full reply or an exception.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace BTClientLib.lib
{
    class SocketClient
    {
        /// <summary>
        /// The whole reply; a failed connect, send or read, a read timeout included, throws.
        /// </summary>
        public string response;

        public SocketClient(string host, int port, string msg)
        {
            try
            {
                using TcpClient client = new TcpClient(host, port);

                NetworkStream ns = client.GetStream();

                //write data all
                int offset = 0;
                byte[] bytes = Encoding.UTF8.GetBytes(msg);
                int size = bytes.Length;
                int chunkSize = 1024;
                // Writes in 1024-byte slices; a 2500-byte message goes out as 1024, 1024 and 452
                // bytes.
                while (offset < size)
                {
                    int remaining = Math.Min(chunkSize, size - offset);
                    ns.Write(bytes, offset, remaining);
                    offset += remaining;
                }

                int totalBytesReceived = 0;
                int bytesReceived = 0;
                byte[] barr = new byte[256];
                StringBuilder response = new StringBuilder();
                // A Decoder keeps a multi-byte UTF-8 character that is split across two 256-byte
                // reads intact, instead of decoding each block on its own.
                Decoder decoder = Encoding.UTF8.GetDecoder();
                char[] chars = new char[256];
                ns.ReadTimeout = 1500;
                try
                {
                    // Read returns 0 only when the peer closes the connection; a server that stays
                    // silent for 1500 ms makes Read throw instead.
                    while ((bytesReceived = ns.Read(barr, 0, 256)) > 0)
                    {
                        totalBytesReceived = totalBytesReceived + bytesReceived;
                        Console.WriteLine("RECIVED: {0}, {1}", bytesReceived, totalBytesReceived);
                        response.Append(chars, 0, decoder.GetChars(barr, 0, bytesReceived, chars, 0));
                    }

                    this.response = response.ToString();

                }
                catch
                {
                    Console.WriteLine("Timeout!");
                    throw;
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                throw;
            }
        }

    }
}
