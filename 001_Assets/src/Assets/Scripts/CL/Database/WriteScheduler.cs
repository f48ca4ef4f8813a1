/*
 * Serialises sensor measurement writes to an IStorage. It keeps one FIFO queue of write requests
 * per measurement identifier for each kind of data: timestamped value streams and timed packets. A
 * Schedule call registers the measurement with storage when needed, then enqueues a request
 * carrying the queue's current cancellation source. It starts a background worker only when that
 * request is the sole entry. The worker peeks, writes, calls back on success and only then
 * dequeues. The removal handlers cancel the sources and clear Initialized, so the next Schedule
 * call re-registers the measurement and issues a new source.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;


namespace Assets.Scripts.CL.Database
{
    public class WriteScheduler
    {
        /// <summary>
        /// Receives both the registration of each measurement and the actual writes, and is called
        /// from scheduling callers as well as from worker tasks.
        /// </summary>
        private IStorage storage;

        /// <summary>
        /// Holds one entry per measurement identifier, found by linear search on
        /// MeasurementIdentifier. Entries are only ever added, so a measurement keeps its queue
        /// across sessions and is re-initialised rather than recreated.
        /// </summary>
        private ConcurrentBag<MeasurementWritingQueue<WriteRequestStream>> writeRequestsStream = new ConcurrentBag<MeasurementWritingQueue<WriteRequestStream>>();
        /// <summary>
        /// Packet counterpart of writeRequestsStream. The stream and packet queues for the same
        /// identifier are independent, each with its own worker and cancellation source.
        /// </summary>
        private ConcurrentBag<MeasurementWritingQueue<WriteRequestPacket>> writeRequestsPacket = new ConcurrentBag<MeasurementWritingQueue<WriteRequestPacket>>();

        public WriteScheduler(IStorage storage)
        {
            this.storage = storage;

            writeRequestsStream = new ConcurrentBag<MeasurementWritingQueue<WriteRequestStream>>();
            writeRequestsPacket = new ConcurrentBag<MeasurementWritingQueue<WriteRequestPacket>>();
        }

        /// <summary>
        /// Queues count values with their timestamps and returns at once. The callback runs on the
        /// worker task only after storage reports success. The request holds references to times
        /// and values, not copies, so the write sees whatever they contain when it runs.
        /// </summary>
        public void ScheduleValuesSave(MeasurementMetadata metadata, int count, ConcurrentQueue<long> times, ConcurrentQueue<float> values, Action callback)
        {
            // A zero or negative count skips registration and queueing and runs the callback
            // synchronously on the calling thread; for example, count 0 calls back immediately.
            if (count < 1)
            {
                callback?.Invoke();
                return;
            }

            // This must precede GetQueueStream and GetToken: it creates the queue entry on first
            // use, and after a cancellation it installs a new source so the request below does not
            // start out cancelled. If storage refuses the measurement it throws, so nothing is
            // queued and the callback never runs.
            CheckOrAddMeasurementToSessionStream(metadata);

            var streamQueue = GetQueueStream(metadata.MeasurementIdentifier);

            // Only the request that makes the queue non-empty starts a worker; later requests are
            // picked up by the worker already looping. The lock makes enqueue and this check
            // atomic against other scheduling callers.
            lock (streamQueue)
            {
                streamQueue.Enqueue(new WriteRequestStream(metadata.MeasurementIdentifier, count, values, times, GetToken(metadata.MeasurementIdentifier, true), callback));

                if (streamQueue.Count == 1)
                {
                    StartNewWritingDataThreadStream(metadata.MeasurementIdentifier);
                }
            }
        }

        /// <summary>
        /// Packet counterpart of ScheduleValuesSave with the same rules: an immediate callback for
        /// a count below 1, registration before queueing, and a single worker per non-empty queue.
        /// </summary>
        public void SchedulePacketsSave(MeasurementMetadata metadata, int count, ConcurrentQueue<SensorTimedPacket> packets, Action callback)
        {
            if (count < 1)
            {
                callback?.Invoke();
                return;
            }

            CheckOrAddMeasurementToSessionPacket(metadata);

            var packetQueue = GetQueuePacket(metadata.MeasurementIdentifier);

            lock (packetQueue)
            {
                packetQueue.Enqueue(new WriteRequestPacket(metadata.MeasurementIdentifier, count, packets, GetToken(metadata.MeasurementIdentifier, false), callback));

                if (packetQueue.Count == 1)
                {
                    StartNewWritingDataThreadPacket(metadata.MeasurementIdentifier);
                }
            }
        }



        /// <summary>
        /// Handles three cases. An unknown identifier is registered with storage and gets a fresh,
        /// initialised queue; a known, initialised one is left alone. A known one that a removal
        /// handler de-initialised is registered again and its cancelled source replaced, while any
        /// requests still queued are kept.
        /// </summary>
        private void CheckOrAddMeasurementToSessionStream(MeasurementMetadata metadata)
        {
            if (writeRequestsStream.Any(q => q.MeasurementIdentifier == metadata.MeasurementIdentifier) == false)
            {
                TryAddNewMeasurementToStorage(metadata, true);

                writeRequestsStream.Add(new MeasurementWritingQueue<WriteRequestStream>(metadata.MeasurementIdentifier));
            }
            else
            {
                var requestQueue = writeRequestsStream.First(q => q.MeasurementIdentifier == metadata.MeasurementIdentifier);

                if (requestQueue.Initialized == false)
                {
                    // Registration runs before Initialized is set, so if it throws the flag stays
                    // false and the next call retries.
                    TryAddNewMeasurementToStorage(metadata, true);

                    requestQueue.Initialized = true;
                    requestQueue.CancellationToken = new CancellationTokenSource();
                }
            }
        }

        private void CheckOrAddMeasurementToSessionPacket(MeasurementMetadata metadata)
        {
            if (writeRequestsPacket.Any(q => q.MeasurementIdentifier == metadata.MeasurementIdentifier) == false)
            {
                TryAddNewMeasurementToStorage(metadata, false);

                writeRequestsPacket.Add(new MeasurementWritingQueue<WriteRequestPacket>(metadata.MeasurementIdentifier));
            }
            else
            {
                var requestQueue = writeRequestsPacket.First(q => q.MeasurementIdentifier == metadata.MeasurementIdentifier);

                if (requestQueue.Initialized == false)
                {
                    TryAddNewMeasurementToStorage(metadata, false);

                    requestQueue.Initialized = true;
                    requestQueue.CancellationToken = new CancellationTokenSource();
                }
            }
        }

        /// <summary>
        /// Routes registration to the stream or packet method of storage and turns a false result
        /// into an exception, which propagates out of the Schedule call.
        /// </summary>
        private void TryAddNewMeasurementToStorage(MeasurementMetadata metadata, bool stream)
        {
            var success = false;

            if (stream)
                success = storage.TryAddNewMeasurementToSessionStream(metadata);
            else
                success = storage.TryAddNewMeasurementToSessionPacket(metadata);

            if (!success)
            {
                throw new Exception($"Failed to add new measurement to session. aborting SaveValues(). isStream: {stream}");
            }
        }



        /// <summary>
        /// Runs as a background task that drains the identifier's queue until it is empty. The head
        /// is only peeked while being written; keeping Count at least 1 stops ScheduleValuesSave
        /// from starting a second worker for this queue, so writes stay in order.
        /// </summary>
        private void StartNewWritingDataThreadStream(string measurementID)
        {
            SafeTaskRunner.Run(() =>
            {
                while (GetQueueStream(measurementID).TryPeek(out var request))
                {
                    bool success = false;

                    try
                    {
                        success = storage.WriteDataStream(request);
                    }
                    catch (OperationCanceledException)
                    {
                        // On cancellation this request and every pending request with a cancelled
                        // token are dropped without their callbacks; requests added after a
                        // re-initialisation are kept and the worker goes on with them.
                        Debug.LogError($"Writing data to {measurementID} cancelled. Clearing queue.");

                        var queue = GetQueueStream(measurementID);
                        queue.TryDequeue(out var cancelled);
                        while (queue.TryPeek(out var pending) && pending.CancellationToken.IsCancellationRequested)
                        {
                            queue.TryDequeue(out cancelled);
                        }

                        // The cancelled head was already removed above, so this skips the dequeue
                        // at the end of the loop and re-checks the queue.
                        continue;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"Writing data to {measurementID} failed: {e}");
                    }

                    if (success == true)
                    {
                        request.Callback?.Invoke();
                    }
                    else
                    {
                        Debug.LogError($"Values for {measurementID} were not added!");
                    }

                    // Removing the head only now ends the in-progress state. If this empties the
                    // queue, the next Schedule call sees Count 1 and starts a new worker.
                    GetQueueStream(measurementID).TryDequeue(out var toRemove);
                }
            });
        }

        /// <summary>
        /// Packet counterpart of StartNewWritingDataThreadStream, with the same ordering,
        /// cancellation cleanup and callback rules.
        /// </summary>
        private void StartNewWritingDataThreadPacket(string measurementID)
        {
            SafeTaskRunner.Run(() =>
            {
                while (GetQueuePacket(measurementID).TryPeek(out var request))
                {
                    bool success = false;

                    try
                    {
                        success = storage.WriteDataPacket(request);
                    }
                    catch (OperationCanceledException)
                    {
                        Debug.LogError($"Writing data to {measurementID} cancelled. Clearing queue.");

                        var queue = GetQueuePacket(measurementID);
                        queue.TryDequeue(out var cancelled);
                        while (queue.TryPeek(out var pending) && pending.CancellationToken.IsCancellationRequested)
                        {
                            queue.TryDequeue(out cancelled);
                        }

                        continue;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"Writing data to {measurementID} failed: {e}");
                    }

                    if (success == true)
                    {
                        request.Callback?.Invoke();
                    }
                    else
                    {
                        Debug.LogError($"Values for {measurementID} were not added!");
                    }

                    GetQueuePacket(measurementID).TryDequeue(out var toRemove);
                }
            });
        }

        /// <summary>
        /// Cancels the source of every stream and packet queue and marks each one uninitialised.
        /// Queued requests stay for the workers, which drop those whose write ends in
        /// OperationCanceledException. The next Schedule call for an identifier re-registers it and
        /// gets a new source.
        /// </summary>
        public void OnCurrentSessionRemoved()
        {
            foreach (var queue in writeRequestsStream)
            {
                queue.CancellationToken.Cancel();

                queue.Initialized = false;
            }

            foreach (var queue in writeRequestsPacket)
            {
                queue.CancellationToken.Cancel();

                queue.Initialized = false;
            }
        }

        /// <summary>
        /// Does the same as OnCurrentSessionRemoved for one identifier, on both its stream and its
        /// packet queue. Both entries must already exist, since First throws
        /// InvalidOperationException when nothing matches.
        /// </summary>
        public void OnSensorInCurrentSessionRemoved(string sensorIdentifier)
        {
            GetToken(sensorIdentifier, true).Cancel();
            writeRequestsStream.First(q => q.MeasurementIdentifier == sensorIdentifier).Initialized = false;

            GetToken(sensorIdentifier, false).Cancel();
            writeRequestsPacket.First(q => q.MeasurementIdentifier == sensorIdentifier).Initialized = false;
        }



        /// <summary>
        /// Requires an entry for the identifier; the Schedule paths and workers reach this only
        /// after CheckOrAddMeasurementToSession has created one.
        /// </summary>
        private ConcurrentQueue<WriteRequestStream> GetQueueStream(string sensorIdentifier)
        {
            return writeRequestsStream.First(q => q.MeasurementIdentifier == sensorIdentifier).RequestQueue;
        }

        private ConcurrentQueue<WriteRequestPacket> GetQueuePacket(string sensorIdentifier)
        {
            return writeRequestsPacket.First(q => q.MeasurementIdentifier == sensorIdentifier).RequestQueue;
        }

        /// <summary>
        /// Returns the queue's current source, which is replaced on re-initialisation. A request
        /// keeps the source it was given, so requests queued before a removal stay cancelled after
        /// it.
        /// </summary>
        private CancellationTokenSource GetToken(string sensorIdentifier, bool stream)
        {
            if (stream)
                return writeRequestsStream.First(q => q.MeasurementIdentifier == sensorIdentifier).CancellationToken;
            else
                return writeRequestsPacket.First(q => q.MeasurementIdentifier == sensorIdentifier).CancellationToken;
        }



        /// <summary>
        /// Holds the per-identifier state shared by scheduling callers, workers and removal
        /// handlers: the pending requests, whether the measurement is registered for the current
        /// session, and the source handed to new requests.
        /// </summary>
        private class MeasurementWritingQueue<T>
        {
            public string MeasurementIdentifier;
            public ConcurrentQueue<T> RequestQueue;
            public bool Initialized;
            public CancellationTokenSource CancellationToken;


            public MeasurementWritingQueue(string measurementIdentifier)
            {
                MeasurementIdentifier = measurementIdentifier;
                RequestQueue = new ConcurrentQueue<T>();
                Initialized = true;
                CancellationToken = new CancellationTokenSource();
            }
        }
        /// <summary>
        /// Being a struct, each enqueue and TryPeek yields a copy. The copies still share the same
        /// queues, callback and source, because those are reference types.
        /// </summary>
        public struct WriteRequestStream
        {
            public string MeasurementID;
            public int Count;
            public ConcurrentQueue<float> Values;
            public ConcurrentQueue<long> Timestamps;
            public Action Callback;
            public CancellationTokenSource CancellationToken;

            public WriteRequestStream(string measurementID, int count, ConcurrentQueue<float> values, ConcurrentQueue<long> timestamps, CancellationTokenSource cancellationToken, Action callback)
            {
                MeasurementID = measurementID;
                Count = count;
                Values = values;
                Timestamps = timestamps;

                CancellationToken = cancellationToken;
                
                Callback = callback;
            }
        }
        /// <summary>
        /// Packet counterpart of WriteRequestStream. Count is passed in alongside the shared
        /// Packets queue rather than derived from it.
        /// </summary>
        public struct WriteRequestPacket
        {
            public string MeasurementID;
            public int Count;
            public ConcurrentQueue<SensorTimedPacket> Packets;
            public Action Callback;
            public CancellationTokenSource CancellationToken;

            public WriteRequestPacket(string measurementID, int count, ConcurrentQueue<SensorTimedPacket> packets, CancellationTokenSource cancellationToken, Action callback)
            {
                MeasurementID = measurementID;
                Count = count;
                Packets = packets;

                CancellationToken = cancellationToken;

                Callback = callback;
            }
        }
    }
}
