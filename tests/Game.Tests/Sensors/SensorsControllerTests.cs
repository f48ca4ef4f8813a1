/*
 * Tests the static sensor controller, reached through Instance, ManagedInstance and TypedInstance.
 * The constructor and Dispose stop all reading and reset the engine loop around each test, so no
 * state carries between tests. The helpers build hardware sensors and the emulator window, set
 * fields by reflection, and poll conditions while pumping engine frames. The tests cover these
 * behaviours: connect and disconnect events, value delivery, port bookkeeping, the demo state,
 * failed and cancelled requests, and the driver state with nothing attached.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GarvoTro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Sensors
{
    /// <summary>
    /// The sensor controller's rules, on the program's own sensors and states. The controller is one
    /// static object, so every test starts from a hard stop.
    /// </summary>
    [Collection("Sensors")]
    public class SensorsControllerTests : IDisposable
    {
        /// <summary>
        /// Resetting before each test as well as after covers a test that ended without Dispose.
        /// </summary>
        public SensorsControllerTests()
        {
            EngineLoop.Reset();
            SensorsController.ManagedInstance.HardStopReading();
        }

        public void Dispose()
        {
            SensorsController.ManagedInstance.HardStopReading();
            EngineLoop.Reset();
        }

        /// <summary>
        /// Builds a sensor of the given type and initialises it with its id, port and code; the
        /// code defaults to M501 and also goes in as the first argument.
        /// </summary>
        internal static NauraSensor HardwareSensor(SensorType type, string id, string port, string code = "M501")
        {
            var sensor = NauraWinSensorState<ForSchoolSensor>.CreateNauraSensor(type);
            sensor.InitializeSensor(code, new List<SensorType> { type },
                new NauraSensorData(0, port, id, null, 115200, "2.04", "01.01.2021", code));
            return sensor;
        }

        /// <summary>
        /// The lab's emulator window with its slider, as the demo state needs it.
        /// </summary>
        internal static SensorEmulatorController Emulator()
        {
            // The emulator keeps the first instance; the one of an earlier test is gone.
            typeof(SensorEmulatorController).GetProperty(nameof(SensorEmulatorController.Instance)).SetValue(null, null);
            // The slider and window are set directly because the component is created without a
            // scene to wire them.
            var emulator = new GameObject("emulator").AddComponent<SensorEmulatorController>();
            Set(emulator, "_slider", new GameObject("slider").AddComponent<Slider>());
            Set(emulator, "window", new GameObject("window"));
            return emulator;
        }

        /// <summary>
        /// Finds the field by name, public or not, on the runtime type. A private field declared
        /// only on a base type is not found, and GetField then returns null, so SetValue throws.
        /// </summary>
        internal static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        /// <summary>
        /// Checks done first, so a condition already true returns at once with no frame. Otherwise
        /// each round runs one engine frame and sleeps 10 ms. With the default 5000 ms that is at
        /// most about 500 rounds before it returns false.
        /// </summary>
        internal static bool WaitFor(Func<bool> done, int milliseconds = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!done())
            {
                if (DateTime.UtcNow > end)
                    return false;
                EngineLoop.Frame();
                Thread.Sleep(10);
            }
            return true;
        }

        [Fact]
        public void ConnectingAndDisconnectingASensorTellsTheListeners()
        {
            var events = new List<(ISensor, bool)>();
            Action<ISensor, bool> listener = (sensor, state) => events.Add((sensor, state));
            SensorsController.Instance.OnSensorStateChanged += listener;
            try
            {
                var sensor = HardwareSensor(SensorType.Sound, "1234", "COM3");

                // A second sensor with the same id and port is refused, and the first instance
                // stays registered.
                Assert.True(SensorsController.ManagedInstance.SetConnectedSensor(sensor));
                Assert.False(SensorsController.ManagedInstance.SetConnectedSensor(HardwareSensor(SensorType.Sound, "1234", "COM3")));
                Assert.Same(sensor, SensorsController.Instance.GetSensor("1234"));
                Assert.True(SensorsController.Instance.TryGetSensorByCode(SensorData.CODE_SOUND, out _));

                var (removed, removedSensor) = SensorsController.ManagedInstance.DisconnectSensor("1234", true);

                Assert.True(removed);
                Assert.Same(sensor, removedSensor);
                Assert.False(SensorsController.Instance.AnySensorConnected());
                // Listeners saw exactly the connect and then the disconnect; the refused duplicate
                // raised no event.
                Assert.Equal(new (ISensor, bool)[] { (sensor, true), (sensor, false) }, events.ToArray());
                Assert.False(SensorsController.ManagedInstance.DisconnectSensor("1234", true).Item1);
            }
            finally
            {
                // The controller is static, so the listener is removed even when an assert fails.
                SensorsController.Instance.OnSensorStateChanged -= listener;
            }
        }

        [Fact]
        public void ASensorsReadingReachesTheValueListenersAndTheCurrentSensor()
        {
            // The actual type is set to temperature first, so the temperature sensor connected
            // next is the one CurrentSensor reports.
            SensorsController.TypedInstance.SetActualSensorType(SensorType.Temperature);
            var sensor = HardwareSensor(SensorType.Temperature, "77", "COM4", "T101");
            SensorsController.ManagedInstance.SetConnectedSensor(sensor);
            SensorOutputData received = null;
            Action<SensorOutputData> listener = data => received = data;
            SensorsController.Instance.OnSensorValueUpdated += listener;
            try
            {
                // The asserts follow without waiting, so the value reaches listeners on this same
                // call.
                sensor.SetNewValues(new List<float> { 21.5f }, 0);

                Assert.Equal(21.5f, received.CurrentValue);
                Assert.Equal("77", received.Sensor.sensorID);
                Assert.True(SensorsController.TypedInstance.IsCurrentSensorConnected());
                Assert.Equal(21.5f, SensorsController.TypedInstance.CurrentSensor.CurrentValue);
            }
            finally
            {
                SensorsController.Instance.OnSensorValueUpdated -= listener;
            }
        }

        [Fact]
        public void APortIsReadOnceAndForgottenWhenItDisappears()
        {
            // AddNewReading returns true only the first time a port is added.
            Assert.True(SensorsController.ManagedInstance.AddNewReading("COM3"));
            Assert.False(SensorsController.ManagedInstance.AddNewReading("COM3"));
            SensorsController.ManagedInstance.AddNewReading("COM5");
            SensorsController.ManagedInstance.SetReadingPortName("COM3", "M501");

            // Given the ports still present, the controller returns the reading ports missing from
            // that list; here that is COM5 alone.
            var gone = SensorsController.ManagedInstance.GetDisconnectedPorts(new[] { "COM3" });

            Assert.Equal("COM5", Assert.Single(gone).Key);
            Assert.Equal("M501", SensorsController.ManagedInstance.GetReadingPortName("COM3"));
            // A zero delay removes the port at once, and .Result blocks until the task ends.
            Assert.True(SensorsController.ManagedInstance.TryRemovePortAfterDelay("COM5", 0).Result);
            Assert.False(SensorsController.ManagedInstance.HasKeyInReadingProcess("COM5"));
            // Naming a port that is no longer being read has no effect, so its name reads back as
            // null.
            SensorsController.ManagedInstance.SetReadingPortName("COM5", "T101");
            Assert.Null(SensorsController.ManagedInstance.GetReadingPortName("COM5"));
        }

        [Fact]
        public void TheDemoStateGivesTheLabASimulatedSensorReadingTheEmulatorUntilStopped()
        {
            var emulator = Emulator();
            SensorsController.TypedInstance.SetActualSensorType(SensorType.Light);
            var stopped = 0;
            Action onStop = () => stopped++;
            SensorsController.ManagedInstance.OnStopReading += onStop;
            try
            {
                SensorsController.ManagedInstance.SetStateAndRunSensors(SensorStateName.Demo);

                Assert.True(SensorsController.TypedInstance.SensorSimulated);
                Assert.Equal(SensorType.Light, SensorsController.TypedInstance.CurrentSensor.Type);
                // The light lab's emulator runs from 0 to 1050 and starts half way.
                Assert.True(WaitFor(() => SensorsController.TypedInstance.CurrentSensor.CurrentValue == 525f));

                // Stopping ends the simulation and raises OnStopReading once; the counter below
                // checks that count.
                SensorsController.ManagedInstance.HardStopReading();

                Assert.False(SensorsController.TypedInstance.SensorSimulated);
                Assert.False(SensorsController.TypedInstance.IsCurrentSensorConnected());
                Assert.Equal(1, stopped);
            }
            finally
            {
                SensorsController.ManagedInstance.OnStopReading -= onStop;
            }
        }

        [Fact]
        public void ARequestThatFailsAnswersAnErrorAndACancelledOneIsDropped()
        {
            string answer = null;
            // The request's function throws, and the controller answers the callback with one of
            // its ERRORS strings instead of the exception.
            SensorsController.ManagedInstance.SendWithToken(new SensorRequest(
                () => throw new System.IO.IOException("port closed"), a => answer = a,
                SensorType.Temperature, SensorRequest.RequestType.GetCurrentValue, new CancellationTokenSource()));
            // The answer arrives off the calling thread, hence the polling.
            Assert.True(WaitFor(() => answer != null));
            Assert.Contains(answer, SensorsController.ERRORS);

            var cancelled = new CancellationTokenSource();
            var called = false;
            SensorsController.ManagedInstance.SendWithToken(new SensorRequest(
                async () => { await Task.Delay(50); return "value"; }, a => called = true,
                SensorType.Temperature, SensorRequest.RequestType.GetCurrentValue, cancelled));
            // Cancelled while the request is still in its 50 ms delay. The 300 ms wait is expected
            // to time out, so its result is not asserted.
            cancelled.Cancel();
            WaitFor(() => called, 300);
            Assert.False(called);
        }

        [Fact]
        public void TheDriverLibraryReportsNoSensor()
        {
            var state = new GarvoTroSensorState();

            // The driver library initialises without error even with no device attached.
            Assert.Equal(GarvoTroApi.GarvoTroStatus.SE_OK, state.SdkConnector.Init(false, false).Result);
            SensorsController.ManagedInstance.SwitchSensorState(state);

            Assert.False(SensorsController.TypedInstance.SensorSimulated);
            // Zero serial devices connected, so the state exposes no sensor.
            Assert.Equal(0, state.SdkConnector.InitConnected(GarvoTroApi.GarvoTroDeviceType.Serial));
            Assert.False(SensorsController.Instance.AnySensorConnected());
        }
    }
}
