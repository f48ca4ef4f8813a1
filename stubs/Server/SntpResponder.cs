// Stand-in for a time server: SNTP (RFC 4330) on UDP at 127.0.0.1, on the web server stand-in's port number
// (another free port when that one is taken); each client request is kept among the Requests and answered with
// this machine's current time.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace GameServer
{
    public sealed partial class GameServerStandIn
    {
        /// <summary>
        /// The Method of a time request among the Requests.
        /// </summary>
        public const string SNTP = "SNTP";

        private const int NTP_PACKET_SIZE = 48;
        private static readonly DateTime NtpEra = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private UdpClient sntp;
        private Task sntpLoop;

        /// <summary>
        /// The UDP port the time server answers on.
        /// </summary>
        public int SntpPort { get; private set; }

        private void StartSntp(int port)
        {
            try
            {
                sntp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            }
            catch (SocketException)
            {
                sntp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            }
            SntpPort = ((IPEndPoint)sntp.Client.LocalEndPoint).Port;
            sntpLoop = Task.Run(AnswerTime);
        }

        private void StopSntp()
        {
            sntp?.Close();
            try
            {
                sntpLoop?.Wait(2000);
            }
            catch (AggregateException)
            {
            }
            sntp = null;
        }

        private async Task AnswerTime()
        {
            var socket = sntp;
            while (true)
            {
                UdpReceiveResult request;
                try
                {
                    request = await socket.ReceiveAsync();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    // A client gone before its answer; the loop ends only when the server stops.
                    if (sntp != socket)
                    {
                        return;
                    }
                    continue;
                }

                var arrived = DateTime.UtcNow;
                var asked = request.Buffer;
                // Only a client's request (mode 3) of a whole packet is answered.
                if (asked.Length < NTP_PACKET_SIZE || (asked[0] & 0x07) != 3)
                {
                    continue;
                }
                received.Enqueue(new Received { Method = SNTP, Path = "", Query = "", Body = "" });

                var answer = new byte[NTP_PACKET_SIZE];
                // No leap warning, the client's version, mode 4 (server); stratum 1, its poll, precision 2^-20.
                answer[0] = (byte)(asked[0] & 0x38 | 4);
                answer[1] = 1;
                answer[2] = asked[2];
                answer[3] = unchecked((byte)-20);
                answer[12] = (byte)'L';
                answer[13] = (byte)'O';
                answer[14] = (byte)'C';
                answer[15] = (byte)'L';
                WriteTimestamp(answer, 16, arrived);
                // The originate timestamp is the client's transmit timestamp.
                Array.Copy(asked, 40, answer, 24, 8);
                WriteTimestamp(answer, 32, arrived);
                WriteTimestamp(answer, 40, DateTime.UtcNow);
                try
                {
                    await socket.SendAsync(answer, answer.Length, request.RemoteEndPoint);
                }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
                {
                }
            }
        }

        private static void WriteTimestamp(byte[] packet, int offset, DateTime time)
        {
            var since = time - NtpEra;
            ulong seconds = (ulong)since.Ticks / TimeSpan.TicksPerSecond;
            ulong fraction = ((ulong)since.Ticks % TimeSpan.TicksPerSecond << 32) / TimeSpan.TicksPerSecond;
            for (int i = 0; i < 4; i++)
            {
                packet[offset + i] = (byte)(seconds >> 24 - 8 * i);
                packet[offset + 4 + i] = (byte)(fraction >> 24 - 8 * i);
            }
        }
    }
}
