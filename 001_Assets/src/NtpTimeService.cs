/*
 * Asks the NTP server in Host and Port for the time with one client packet over UDP and turns the
 * answer's transmit timestamp into a UTC DateTime. Any failure, including no answer within three
 * seconds, is logged and returns false with the fallback time.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace NtpTimeService
{
    /// <summary>
    /// Time from an NTP server (one SNTP request over UDP). The server is a setting; it starts at
    /// the public NIST server.
    /// </summary>
    public class NtpServerInteraction : IGetTime
    {
        private const int NTP_PACKET_SIZE = 48;
        private const int TRANSMIT_TIMESTAMP_OFFSET = 40;
        private const int TIMEOUT_MS = 3000;

        public static string Host { get; set; } = "time.nist.gov";
        public static int Port { get; set; } = 123;

        public (bool getSuccess, DateTime dateTime) GetTime()
        {
            try
            {
                var request = new byte[NTP_PACKET_SIZE];
                // Leap indicator 0, version 3, mode 3 (client).
                request[0] = 0x1B;

                using (var socket = new UdpClient())
                {
                    socket.Client.ReceiveTimeout = TIMEOUT_MS;
                    socket.Connect(Host, Port);
                    socket.Send(request, request.Length);
                    IPEndPoint remote = null;
                    // Blocks until a datagram arrives; after ReceiveTimeout it throws
                    // SocketException, which the catch below handles.
                    byte[] answer = socket.Receive(ref remote);

                    ulong seconds = ReadUInt32(answer, TRANSMIT_TIMESTAMP_OFFSET);
                    ulong fraction = ReadUInt32(answer, TRANSMIT_TIMESTAMP_OFFSET + 4);
                    // NTP seconds count from 1900 and the fraction counts 2^32 parts of a second:
                    // seconds 100 and fraction 0x80000000 give 100000 + 500 = 100500 ms.
                    double milliseconds = seconds * 1000d + fraction * 1000d / 0x100000000L;
                    return (true, new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds));
                }
            }
            catch (Exception e)
            {
                Debug.Log($"GetTimeFromNtp exception: {e.Message}");
                // An answer shorter than 48 bytes also ends here, through an index error in
                // ReadUInt32.
                return (false, TimeChecker.customDateTime);
            }
        }

        /// <summary>
        /// Reads big-endian, as NTP sends it.
        /// </summary>
        private static ulong ReadUInt32(byte[] data, int offset) =>
            (ulong)data[offset] << 24 | (ulong)data[offset + 1] << 16 | (ulong)data[offset + 2] << 8 | data[offset + 3];
    }
}
