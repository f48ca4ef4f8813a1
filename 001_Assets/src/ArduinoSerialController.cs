/*
 * Runs a background thread that finds the device among the serial ports, performs a handshake,
 * writes queued commands and reads reply lines, while Update on the main thread handles those
 * replies. Two synchronized queues are the only hand-off between the threads. Send adds requests
 * that Communicate takes; Communicate adds device lines, status strings and exception text that
 * Update dispatches to connection events, to the onReceive callback, or to a restart. Awake starts
 * the first cycle, and Restart and OnDestroy end the loop by setting stopThread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using UnityEngine;

public class ArduinoSerialController : MonoBehaviour
{
    /// <summary>
    /// Filled by the read thread and emptied by Update, which tells device lines, status strings
    /// and exception text apart only by their content.
    /// </summary>
    private Queue responses = Queue.Synchronized(new Queue());
    private Queue requests =  Queue.Synchronized(new Queue());
    static AutoResetEvent serialEvent = new AutoResetEvent(false);
    bool stopThread;
    Thread serialReadThread;
    const int baudRate = 115200;
    SerialPort port;
    string[] ports;
    /// <summary>
    /// Set true when Update sees OPEN_PORT_MESSAGE and false when it sees CONNECTION_LOST.
    /// </summary>
    public bool IsReady { get; private set; }
    const string HANDSHAKE_REQUEST = "i\n";
    const string PING_REQUEST = "p\n";
    const string HANDSHAKE_RESPONSE = "NAUROBO";
    const string UNKNOWN_RESPONSE = "Response not recognized";
    const string OPEN_PORT_MESSAGE = "port is open";
    const string CONNECTION_LOST = "port connection was lost";
    const string SYSTEM_IO_EXEPTION = "System.IO.IOException";
    /// <summary>
    /// DateTime ticks are 100 ns each, so 30,000,000 ticks is 3 seconds of read timeouts before a
    /// ping.
    /// </summary>
    const long CHECK_INTERVAL = 30000000;  
    /// <summary>
    /// Every ReadLine waits at most 200 ms; the resulting TimeoutException is what drives the ping
    /// check in Communicate.
    /// </summary>
    const int READ_TIME_OUT = 200;
    const int WRITE_TIME_OUT = 200;
    public Action OnDeviceConnected;
    public Action OnDeviceDisconnected;
    /// <summary>
    /// Holds one listener at a time: each Send with a callback replaces it, and it receives every
    /// line that is not a status string.
    /// </summary>
    private Action<string> onReceive;

    void Awake()
    {
        Connect();
    }

    void Connect()
    {
        // Restart leaves this true, so it must be cleared before the new thread's loop first
        // checks it.
        stopThread = false;
        serialReadThread = new Thread(Communicate);
        serialReadThread.Start();
        ports = PortNames();
    }

    /// <summary>
    /// The serial ports to scan for the robot.
    /// </summary>
    protected virtual string[] PortNames()
    {
        return SerialPort.GetPortNames();
    }

    /// <summary>
    /// Must run on the main thread; it stops the read thread and starts a fresh one with a new
    /// port scan.
    /// </summary>
    void Restart()
    {
        OnDeviceDisconnected?.Invoke();
        port.Close();
        stopThread = true;
        // Blocks the main thread until Communicate next checks stopThread, which can take one
        // pending read or one port scan with its 300 ms sleep.
        serialReadThread.Join();
        Connect();
    }

    IEnumerator StartPort()
    {
        IEnumerator Check()
        {
            return new CustomWaitForBoolean(() => !CheckPort(),
                () => { IsReady = true; Debug.LogError("port is open!!"); OnDeviceConnected?.Invoke(); },
                () => { IsReady = false; });
        }
        yield return Check();
    }

    /// <summary>
    /// Returns true with `port` left on the port that answered the handshake; if there are no ports
    /// or every port fails, it sleeps 300 ms, reloads the names and returns false so the caller
    /// tries again.
    /// </summary>
    bool CheckPort()
    {
        if (ports.Length == 0)
        {
            Thread.Sleep(300);
            ports = PortNames();
            return false;
        }
        foreach (String portName in ports)
        {
            try
            {
                // Four-character names such as COM3 and device paths such as /dev/ttyACM0 open as
                // is; longer Windows names need the device-namespace prefix.
                if (portName.Length == 4 || portName.StartsWith("/"))
                {
                    port = new SerialPort(portName, baudRate);
                }
                else
                {
                    port = new SerialPort(@"\\.\" + portName, baudRate);
                }
                port.Open();
                // The timeouts are set after Open, so the handshake ReadLine below waits at most
                // 200 ms for its line.
                port.WriteTimeout = WRITE_TIME_OUT;
                port.ReadTimeout = READ_TIME_OUT;
                port.Write(HANDSHAKE_REQUEST);
                String handshakeReply = port.ReadLine();
                // Open message is queued only after the reply is checked, so Update reports a
                // connection only for an accepted port.
                responses.Enqueue(handshakeReply);
                // The raw reply is already queued, so even a rejected reply reaches onReceive
                // through Update's default case.
                if (handshakeReply != HANDSHAKE_RESPONSE)
                {
                    throw new Exception(UNKNOWN_RESPONSE);
                }
                responses.Enqueue(OPEN_PORT_MESSAGE);
                return true;
            }
            catch (Exception e)
            {
                // This text begins with "exception on port", not "System.IO.IOException", so
                // Update passes it to onReceive instead of restarting.
                responses.Enqueue("exception on port " + portName + " " + e);
                port.Close();
            }
        }
        Thread.Sleep(300);
        ports = PortNames();

        return false;
    }

    /// <summary>
    /// Each pass reconnects if needed, writes at most one queued request, then blocks in ReadLine,
    /// so a backlog of commands is sent one per read cycle.
    /// </summary>
    void Communicate()
    {
        long checkTimer = 0;
        while (!stopThread)
        {
            try
            {
                if (port == null || !port.IsOpen)
                {
                    if (!CheckPort())
                    {
                        // Checked again after a scan because CheckPort can sleep, and stopThread
                        // may have been set during that time.
                        if (stopThread)
                        {
                            break;
                        }
                        continue;
                    }
                    else
                    {
                        if (stopThread)
                        {
                            break;
                        }
                    }
                }
                try
                {
                    if (requests.Count > 0)
                    {
                        String request = (string)requests.Dequeue();
                        port.Write(request);
                        Debug.LogError("Command: " + request);
                    }
                    // This read runs on every pass, even when nothing was sent, so the 200 ms
                    // timeout also sets the pace of the loop.
                    String response = port.ReadLine();
                    if (!string.IsNullOrEmpty(response))
                    {
                        responses.Enqueue(response); 
                    }
                    // Any successful read restarts the quiet period, so a ping goes out only after
                    // 3 s of nothing but timeouts.
                    checkTimer = DateTime.Now.Ticks;
                }
                catch (TimeoutException)
                {
              
                    // checkTimer starts at 0, so if the first read after connecting times out, a
                    // ping is sent at once.
                    if (DateTime.Now.Ticks > checkTimer + CHECK_INTERVAL)
                    {
                        checkTimer = DateTime.Now.Ticks;
                        try
                        {
                            port.Write(PING_REQUEST);
                            responses.Enqueue(port.ReadLine());
                        }
                        catch (Exception e)
                        {
                            // CONNECTION_LOST is queued before the exception text, so Update
                            // clears IsReady first. Setting port to null makes the next pass scan
                            // again.
                            responses.Enqueue(CONNECTION_LOST);
                            responses.Enqueue("exception on port " + port.PortName + " " + e);
                            port.Close();
                            port = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // e.ToString() begins with the exception's full type name, so an IOException
                // caught here starts with SYSTEM_IO_EXEPTION and makes Update restart.
                responses.Enqueue(e.ToString());
                continue;
            }
        }

    }

    /// <summary>
    /// Handles every queued response each frame, on the main thread, so the events and callbacks
    /// never run on the read thread.
    /// </summary>
    void Update()
    {
        while (responses.Count > 0)
        {
            String response = (String)responses.Dequeue();
            if (response.StartsWith(SYSTEM_IO_EXEPTION))
            {
                // Both queues are cleared so that replies and commands from the old connection are
                // not carried over; the return skips the rest of this frame.
                responses.Clear();
                requests.Clear();
                Restart();
                return;
            }
            switch (response)
            {
                case OPEN_PORT_MESSAGE:
                    IsReady = true;
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.RobotConnected);
                    OnDeviceConnected?.Invoke();
                    continue;
                case CONNECTION_LOST:
                    IsReady = false;
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.RobotDisconnected);
                    OnDeviceDisconnected?.Invoke();
                    continue;
                default:
                    onReceive?.Invoke(response);
                    continue;
            }

        }
    }

    public void RemoveResponseListener()
    {
        // Until another Send with a callback, the lines that go to the default case are dropped.
        onReceive = null;
    }

    public void Send(string text)
    {
        // Appends the newline terminator that each command ends with; this overload keeps the
        // current listener.
        requests.Enqueue(text + "\n");
    }

    public void Send(string text, Action<string> onReceive)
    {
        requests.Enqueue(text + "\n");
        Debug.LogError(text);
        this.onReceive = onReceive;
    }

    public void OnDestroy()
    {
        // Does not wait for the thread; the loop ends the next time it checks stopThread.
        stopThread = true;
        port?.Close();
    }
}
