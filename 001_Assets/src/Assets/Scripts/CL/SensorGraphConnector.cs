/*
 * Keeps a list of sensor output processors, each found by sensor, by sensor ID plus channel, or by
 * the widget reader it serves. Processors are created when a sensor reports a connection, when a
 * port is switched on, or when parameters change for a sensor that has no processor yet. Every
 * incoming sensor output sample is offered to all processors. Widget readers attach to, detach
 * from and read the last value of whichever processor matches them. For packet-mode sensors, the
 * current packet size is pushed into matching processors on every connection or parameter update.
 */
using System.Collections.Generic;
using System.Linq;
using GarvoTro;
using static GarvoTro.SDKParams;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class SensorGraphConnector : BaseSensorConnector
    {
        /// <summary>
        /// Entries are only ever appended in this class and nothing here removes them, so
        /// processors outlive a disconnected sensor and are reused if it reconnects.
        /// </summary>
        private List<SensorOutputProcessing.SensorOutputProcessor> sensorOutputProcessors = new List<SensorOutputProcessing.SensorOutputProcessor>();

        /// <summary>
        /// Passed as the location of every event this class records through SendEvent.
        /// </summary>
        private const string EVENT_LOCATION = "SensorGraphConnector";

        public static SensorGraphConnector Instance { get; private set; }

        protected override void Awake()
        {
            Application.targetFrameRate = 60;

            SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance);
            base.Awake();
        }

        private void Start()
        {
            // Subscribing in Start means SensorsController.Instance must already be non-null when
            // Start runs, or this line throws.
            SensorsController.Instance.OnSensorStateChanged += OnSensorStateChanged;
            SensorsController.Instance.OnSensorPortSwitched += OnDevicePortSwitched;
            SensorsController.Instance.OnSensorValueUpdated += OnSensorOutputGot;
        }

        /// <summary>
        /// A reader can only be added once a processor for its sensor exists, because
        /// GetProcessorForReader throws otherwise.
        /// </summary>
        public void AddReader(WidgetValuesHolderReal reader)
        {
            var processor = GetProcessorForReader(reader);
            processor.TryAddReader(reader);
        }

        public void RemoveReader(WidgetValuesHolderReal reader)
        {
            var processor = GetProcessorForReader(reader);
            processor.RemoveReader(reader);
        }

        private SensorOutputProcessing.SensorOutputProcessor GetProcessorForReader(WidgetValuesHolderReal reader)
        {
            // First throws InvalidOperationException when no processor matches the reader, and
            // when several match, the earliest one added wins.
            return sensorOutputProcessors.First(p => p.CompareWithValuesHolder(reader));
        }

        /// <summary>
        /// Every change is logged and recorded as an event, but only a true state runs connection
        /// handling; a false state changes no processors.
        /// </summary>
        private void OnSensorStateChanged(ISensor sensor, bool state)
        {
            Debug.Log($"OnSensorStateChanged {sensor.ID} {state}");
            SendEvent(UserEventType.EventType.SensorStateChanged, $"Sensor {sensor.ID} changed state to {state}");
            if (state)
            {
                OnDeviceConnected(sensor);
            }
        }

        private void SendEvent(UserEventType.EventType eventType, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }

        /// <summary>
        /// When no processor matches the sensor, this falls back to full connection handling, which
        /// may create processors. Otherwise it only refreshes packet sizes on processors that
        /// already exist and never adds ones for new channels.
        /// </summary>
        public void OnParametersUpdated(ISensor sensor)
        {
            int processorIndex = sensorOutputProcessors.FindIndex(p => p.CompareWithSensor(sensor));
            if (processorIndex == -1)
            {
                OnDeviceConnected(sensor);
                return;
            }
            if (sensor.IsInPacketMode())
            {
                sensor.TryGetPacketSize(out var packetSize);
                sensorOutputProcessors[processorIndex].UpdatePacketSize(packetSize);
            }
            int channelsCount = sensor.ChannelsCount;
            // Per-channel processors are checked only for sensors with more than one channel, so a
            // three-channel sensor checks channels 0, 1 and 2. A single-channel sensor relies on
            // the processor matched by CompareWithSensor.
            if (channelsCount > 1)
            {
                for (int i = 0; i < channelsCount; i++)
                {
                    // The lambda captures the loop variable i, but FindIndex runs at once, so it
                    // sees the current channel number.
                    int channelIndex = sensorOutputProcessors.FindIndex(p => p.CompareByParams(sensor.ID, i, sensor.IsInPacketMode()));
                    if (channelIndex != -1 && sensor.IsInPacketMode())
                    {
                        sensor.TryGetPacketSize(out var packetSize);
                        sensorOutputProcessors[channelIndex].UpdatePacketSize(packetSize);
                    }
                }
            }
            // Virtual channels are matched by IdAsHardware, which shares the channel-number space
            // that hardware channels use in CompareByParams.
            var virtualChannels = sensor.GetVirtualChannels();
            foreach (ChannelInfo virtualChannel in virtualChannels)
            {
                int virtualChannelIndex = sensorOutputProcessors.FindIndex(p => p.CompareByParams(sensor.ID, virtualChannel.IdAsHardware, sensor.IsInPacketMode()));
                if (virtualChannelIndex != -1 && sensor.IsInPacketMode())
                {
                    sensor.TryGetPacketSize(out var packetSize);
                    sensorOutputProcessors[virtualChannelIndex].UpdatePacketSize(packetSize);
                }
            }
        }

        /// <summary>
        /// Makes sure there is a processor for the sensor's active hardware port, one for each
        /// channel when there are several, and one for each virtual channel. Processors that
        /// already exist only get a packet-size refresh in packet mode. Repeated calls therefore
        /// add nothing new once everything is present.
        /// </summary>
        private void OnDeviceConnected(ISensor sensor)
        {
            int processorIndex = sensorOutputProcessors.FindIndex(p => p.CompareWithSensor(sensor));
            if (processorIndex == -1)
            {
                // The first processor uses the active hardware port as its channel, yet later
                // lookups find it through CompareWithSensor.
                AddProcessor(sensor, sensor.ActiveHardwarePort);
            }
            else
            {
                if (sensor.IsInPacketMode())
                {
                    sensor.TryGetPacketSize(out var packetSize);
                    sensorOutputProcessors[processorIndex].UpdatePacketSize(packetSize);
                }
            }
            int channelsCount = sensor.ChannelsCount;
            if (channelsCount > 1)
            {
                for (int i = 0; i < channelsCount; i++)
                {
                    int channelIndex = sensorOutputProcessors.FindIndex(p => p.CompareByParams(sensor.ID, i, sensor.IsInPacketMode()));
                    if (channelIndex == -1)
                    {
                        AddProcessor(sensor, i);
                    }
                    else
                    {
                        if (sensor.IsInPacketMode())
                        {
                            sensor.TryGetPacketSize(out var packetSize);
                            sensorOutputProcessors[channelIndex].UpdatePacketSize(packetSize);
                        }
                    }
                }
            }

            var virtualChannels = sensor.GetVirtualChannels();
            foreach (ChannelInfo virtualChannel in virtualChannels)
            {
                int virtualChannelIndex = sensorOutputProcessors.FindIndex(p => p.CompareByParams(sensor.ID, virtualChannel.IdAsHardware, sensor.IsInPacketMode()));
                if (virtualChannelIndex == -1)
                {
                    AddProcessor(sensor, virtualChannel.IdAsHardware);
                }
                else
                {
                    if (sensor.IsInPacketMode())
                    {
                        sensor.TryGetPacketSize(out var packetSize);
                        sensorOutputProcessors[virtualChannelIndex].UpdatePacketSize(packetSize);
                    }
                }
            }
        }

        /// <summary>
        /// Only a port switched on matters: processors are added for that port and for any virtual
        /// channel that lacks one. Switching off leaves processors in place, and no packet sizes
        /// are refreshed here.
        /// </summary>
        private void OnDevicePortSwitched(ISensor sensor, int port, bool state)
        {
            if (state)
            {
                bool hasProcessor = sensorOutputProcessors.Any(p => p.CompareByParams(sensor.ID, port, sensor.IsInPacketMode()));
                if (!hasProcessor)
                {
                    AddProcessor(sensor, port);
                }
                var virtualChannels = sensor.GetVirtualChannels();
                foreach (ChannelInfo virtualChannel in virtualChannels)
                {
                    bool hasProcessorForVirtualChannel = sensorOutputProcessors.Any(p => p.CompareByParams(sensor.ID, virtualChannel.IdAsHardware, sensor.IsInPacketMode()));
                    if (!hasProcessorForVirtualChannel)
                    {
                        AddProcessor(sensor, virtualChannel.IdAsHardware);
                    }
                }
            }
        }

        /// <summary>
        /// Packet-mode processors need a packet size at creation. If TryGetPacketSize fails,
        /// nothing is added, so readers of that channel will later throw in AddReader or
        /// GetLastValueForSensor. Non-packet processors are created with true and a packet size of
        /// -1.
        /// </summary>
        private void AddProcessor(ISensor sensor, int channel)
        {
            SensorOutputProcessing.SensorOutputProcessor processor;
            if (sensor.IsInPacketMode())
            {
                if (sensor.TryGetPacketSize(out var packetSize))
                {
                    processor = SensorOutputProcessing.SensorOutputProcessor.Create(sensor.ID, channel, false, packetSize);
                }
                else
                {
                    Debug.LogError("Failed to get packet size for B202");
                    return;
                }
            }
            else
            {
                processor = SensorOutputProcessing.SensorOutputProcessor.Create(sensor.ID, channel, true, -1);
            }
            sensorOutputProcessors.Add(processor);
        }

        /// <summary>
        /// No filtering happens here: each sample goes to every processor, and TryUpdateValues is
        /// left to accept or ignore it.
        /// </summary>
        private void OnSensorOutputGot(SensorOutputData sensorOutputData)
        {
            foreach (var processor in sensorOutputProcessors)
            {
                processor.TryUpdateValues(sensorOutputData);
            }
        }

        /// <summary>
        /// Hands a pool made by a processor to the readers of the processors of that channel.
        /// </summary>
        public void BroadcastValuePoolFromProcessor(SensorTimedValuePool pool)
        {
            // ToList copies the matching processors before the loop, so the list can change during
            // a broadcast without breaking this enumeration.
            foreach (var processor in sensorOutputProcessors.Where(p => p.SensorDataForWidget == pool.SensorData).ToList())
            {
                processor.BroadcastValuePool(pool);
            }
        }

        public float GetLastValueForSensor(WidgetValuesHolderReal reader)
        {
            // Like GetProcessorForReader, this throws when no processor matches the reader.
            return sensorOutputProcessors.First(p => p.CompareWithValuesHolder(reader)).GetLastValue();
        }
    }
}
