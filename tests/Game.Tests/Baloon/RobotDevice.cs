using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Game.Tests.Baloon
{
    /// <summary>
    /// The serial robot for the tests: the far end of a pseudo-terminal pair. It answers the
    /// handshake ("i") with NAUROBO and the ping ("p") with pong, records every other line it is
    /// sent, and answers each with the reply given.
    /// </summary>
    internal sealed class RobotDevice : IDisposable
    {
        /// <summary>
        /// These are the Linux flag values. O_NOCTTY keeps the pseudo-terminal from becoming the
        /// process's controlling terminal.
        /// </summary>
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        /// <summary>
        /// posix_openpt, grantpt and unlockpt must all succeed before the slave side can be opened.
        /// A failure in any of them throws with the last error number.
        /// </summary>
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);

        private readonly FileStream master;
        private readonly Thread thread;
        private readonly string reply;
        /// <summary>
        /// Marked volatile so the serving thread sees the flag that Dispose sets on another thread.
        /// </summary>
        private volatile bool stopped;

        public string PortPath { get; }
        public ConcurrentQueue<string> Commands { get; } = new ConcurrentQueue<string>();
        /// <summary>
        /// This is a field rather than a property so that Interlocked.Increment can take it by ref.
        /// </summary>
        public int Handshakes;

        public RobotDevice(string reply)
        {
            this.reply = reply;
            int fd = posix_openpt(O_RDWR | O_NOCTTY);
            if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0)
            {
                throw new IOException("no pseudo-terminal: " + Marshal.GetLastWin32Error());
            }
            PortPath = Marshal.PtrToStringAnsi(ptsname(fd));
            // A buffer size of 1 makes writes go straight to the master. Because the handle owns
            // the fd, disposing the stream closes it.
            master = new FileStream(new SafeFileHandle((IntPtr)fd, true), FileAccess.ReadWrite, 1);
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        private void Serve()
        {
            var line = new StringBuilder();
            var buffer = new byte[256];
            try
            {
                while (!stopped)
                {
                    int count = master.Read(buffer, 0, buffer.Length);
                    // When a read returns no bytes, the thread waits 10 ms and reads again.
                    if (count <= 0)
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    foreach (char c in Encoding.ASCII.GetString(buffer, 0, count))
                    {
                        // Both CR and LF end a line, and empty lines are skipped. For example, "f
                        // 100\r\n" produces one command, "f 100", not two.
                        if (c != '\n' && c != '\r')
                        {
                            line.Append(c);
                            continue;
                        }
                        if (line.Length > 0)
                        {
                            Answer(line.ToString());
                        }
                        line.Clear();
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Answer(string request)
        {
            switch (request)
            {
                case "i":
                    // The count is raised atomically because tests poll it from another thread.
                    Interlocked.Increment(ref Handshakes);
                    Write("NAUROBO");
                    break;
                case "p":
                    Write("pong");
                    break;
                default:
                    // The command is queued before the reply is written, so it is already recorded
                    // by the time the controller sees the reply.
                    Commands.Enqueue(request);
                    Write(reply);
                    break;
            }
        }

        private void Write(string text)
        {
            // Every answer is sent as ASCII followed by one "\n".
            byte[] bytes = Encoding.ASCII.GetBytes(text + "\n");
            master.Write(bytes, 0, bytes.Length);
            master.Flush();
        }

        public void Dispose()
        {
            // The flag stops the read loop. Closing the master makes any further read or write
            // fail, and Serve's catch clauses end the thread without an error.
            stopped = true;
            master.Dispose();
        }
    }
}
