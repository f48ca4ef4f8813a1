using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Game.Tests.Start;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Baloon
{
    /// <summary>
    /// The robot over its serial link: the program's controller finds the robot on the test's
    /// pseudo-terminal, shakes hands and sends the commands of the blocks.
    /// </summary>
    [Collection("Baloon")]
    public class RobotJobTests : IDisposable
    {
        private readonly StartWorld world = new StartWorld();
        private RobotDevice device;

        /// <summary>
        /// The controller scans the port of the test's robot instead of the machine's ports.
        /// </summary>
        private sealed class TestPortController : ArduinoSerialController
        {
            public static string Port;

            protected override string[] PortNames() => new[] { Port };
        }

        /// <summary>
        /// The controller scans no port until the test's robot is plugged in.
        /// </summary>
        private sealed class LatePortController : ArduinoSerialController
        {
            public static string Port;

            protected override string[] PortNames() => Port == null ? new string[0] : new[] { Port };
        }

        public void Dispose()
        {
            world.Dispose();
            device?.Dispose();
        }

        private SerialArduinoDevice Robot(out ArduinoSerialController controller, string reply = "done")
        {
            world.Singletons(BuildConfig.Robot);
            device = new RobotDevice(reply);
            TestPortController.Port = device.PortPath;
            controller = new GameObject("Serial").AddComponent<TestPortController>();
            var robotObject = new GameObject("Robot");
            robotObject.SetActive(false);
            var robot = robotObject.AddComponent<SerialArduinoDevice>();
            robot.id = "robot";
            PreloaderScene.Set(robot, "_controller", controller);
            robotObject.SetActive(true);
            return robot;
        }

        [Fact]
        public void ACommandReachesTheRobotAndItsReplyComesBack()
        {
            var robot = Robot(out var controller);

            Assert.True(StartWorld.WaitFor(() => controller.IsReady));
            Assert.True(robot.IsAvailable);
            Assert.Equal(1, device.Handshakes);

            // Every line from the robot goes to the listener, the answers to pings too.
            var replies = new System.Collections.Concurrent.ConcurrentQueue<string>();
            robot.Run("f 100", replies.Enqueue);
            Assert.True(StartWorld.WaitFor(() => replies.Contains("done")));
            Assert.All(replies, answer => Assert.Contains(answer, new[] { "done", "pong" }));

            robot.Stop();
            Assert.True(StartWorld.WaitFor(() => device.Commands.Count == 3));
            Assert.Equal(new[] { "f 100", "s", "s" }, device.Commands.ToArray());
        }

        /// <summary>
        /// The code window and the terminal of the robot scene: the blocks print their replies on
        /// the terminal and log the run on the code window.
        /// </summary>
        private static (Terminal terminal, Code code) CodeWindow(ArduinoSerialController controller)
        {
            var terminalObject = new GameObject("Terminal");
            terminalObject.SetActive(false);
            var terminal = terminalObject.AddComponent<Terminal>();
            var body = new GameObject("Body").AddComponent<Text>();
            PreloaderScene.Set(terminal, "headerImage", new GameObject("Icon").AddComponent<Image>());
            PreloaderScene.Set(terminal, "headerText", new GameObject("Header").AddComponent<Text>());
            PreloaderScene.Set(terminal, "bodyText", body);
            terminalObject.SetActive(true);

            var codeObject = new GameObject("Code");
            codeObject.SetActive(false);
            var code = codeObject.AddComponent<Code>();
            PreloaderScene.Set(code, "serialController", controller);
            PreloaderScene.Set(code, "playButtonImage", new GameObject("Play").AddComponent<Image>());
            codeObject.SetActive(true);

            var label = new GameObject("Quest label");
            label.AddComponent<Image>();
            label.AddComponent<Button>();
            var megaphone = new GameObject("Megaphone");
            megaphone.AddComponent<Image>();
            megaphone.transform.SetParent(label.transform);
            new GameObject("Label text").AddComponent<Text>().transform.SetParent(label.transform);
            var editorObject = new GameObject("Editor");
            editorObject.SetActive(false);
            var editor = editorObject.AddComponent<CodeEditor>();
            editor.questLabel = label;
            PreloaderScene.Set(editor, "code", code);
            editorObject.SetActive(true);
            return (terminal, code);
        }

        private static CommandSendMethod Block(SerialArduinoDevice robot, string id, string command)
        {
            var blockObject = new GameObject(id);
            blockObject.SetActive(false);
            var block = blockObject.AddComponent<CommandSendMethod>();
            block.id = id;
            PreloaderScene.Set(block, "_class", robot);
            PreloaderScene.Set(block, "_command", command);
            blockObject.SetActive(true);
            return block;
        }

        /// <summary>
        /// Two blocks run one after the other, as the code window runs its lines: each sends its
        /// command, shows the robot's reply on the terminal and ends after its run time.
        /// </summary>
        [Fact]
        public void BlocksSendTheirCommandsInTurnAndShowTheRepliesOnTheTerminal()
        {
            var robot = Robot(out var controller);
            var (terminal, code) = CodeWindow(controller);
            Assert.True(StartWorld.WaitFor(() => controller.IsReady));
            var body = (Text)typeof(Terminal).GetField("bodyText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(terminal);
            var forward = Block(robot, "forward", "f 100");
            var turn = Block(robot, "turn", "t 90");

            int finished = 0;
            forward.Run(code.State, _ =>
            {
                finished++;
                turn.Run(code.State, __ => finished++);
            });

            Assert.True(StartWorld.WaitFor(() => body.text == "done "));
            Assert.True(StartWorld.WaitFor(() => finished == 2, 20000));
            Assert.Equal(new[] { "f 100", "t 90" }, device.Commands.ToArray());
            Assert.Equal("turn", code.State.Get("robot").item);
            Assert.True(robot.IsAvailable);
        }

        /// <summary>
        /// A condition block asked once for the robot's reading, then run as a command: its reply
        /// goes to the terminal and ends the block.
        /// </summary>
        [Fact]
        public void AConditionBlockAskedForItsValueThenRunShowsItsReplyOnTheTerminal()
        {
            var robot = Robot(out var controller, "21.5");
            var (terminal, code) = CodeWindow(controller);
            Assert.True(StartWorld.WaitFor(() => controller.IsReady));
            var body = (Text)typeof(Terminal).GetField("bodyText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(terminal);
            var blockObject = new GameObject("temperature");
            blockObject.SetActive(false);
            var condition = blockObject.AddComponent<CommandCondition>();
            condition.id = "temperature";
            PreloaderScene.Set(condition, "_class", robot);
            PreloaderScene.Set(condition, "_command", "t");
            blockObject.SetActive(true);

            var values = new System.Collections.Concurrent.ConcurrentQueue<float>();
            condition.RetrieveValue(values.Enqueue);
            Assert.True(StartWorld.WaitFor(() => values.Count == 1));
            bool stopped = false;
            condition.Run(code.State, _ => stopped = true);

            Assert.True(StartWorld.WaitFor(() => body.text == "21.5 "));
            Assert.True(StartWorld.WaitFor(() => stopped, 20000));
            Assert.Equal(new[] { 21.5f }, values.ToArray());
        }

        /// <summary>
        /// A number block's field on the code window given only a minus sign: the minus is dropped
        /// and the block's value becomes 0.
        /// </summary>
        [Fact]
        public void ANumberFieldGivenOnlyAMinusSignSetsTheBlockToZero()
        {
            var robot = Robot(out var controller);
            CodeWindow(controller);
            var number = StartWorld.Build<NumericValue>("number", ("_class", robot));
            number.IntValue = 5;
            var view = StartWorld.Wired<NumericValueGUI>("Number line", null);
            view.SetData(number.InitAndGetMethodData(null));
            var field = (InputField)typeof(CodeLineGUI).GetField("_inputField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(view);

            field.text = "-";
            view.OnUserInput();

            Assert.Equal("0", field.text);
            Assert.Equal(0, number.IntValue);
        }

        /// <summary>
        /// A block program saved as the code window saves it (each block's save object, in JSON, in
        /// its file), read back, rebuilt by the code editor from the class and method names and run
        /// line by line: the robot gets the loaded commands in their order.
        /// </summary>
        [Fact]
        public void ASavedProgramIsLoadedBackAndDrivesTheRobot()
        {
            var robot = Robot(out var controller);
            var (_, code) = CodeWindow(controller);
            Assert.True(StartWorld.WaitFor(() => controller.IsReady));
            var forward = Block(robot, "forward", "f 100");
            var turn = Block(robot, "turn", "t 90");
            PreloaderScene.Set(CodeEditor.Instance, "_methods", new Dictionary<string, List<Method>> { { robot.Id, new List<Method> { forward, turn } } });

            Method[] program = { turn, forward };
            File.WriteAllText(code.Path, JsonConvert.SerializeObject(program.Select(line => line.GetSaveObject()).ToArray()));
            var loaded = JsonConvert.DeserializeObject<CodeSaveObject[]>(File.ReadAllText(code.Path))
                .Select(saved => CodeEditor.Instance.GetMethodFromNames(saved.className, saved.methodName)).ToList();
            Assert.DoesNotContain(loaded, line => program.Contains(line));

            int finished = 0;
            Action<int> runLine = null;
            runLine = i => loaded[i].Run(code.State, _ =>
            {
                if (++finished < loaded.Count)
                {
                    runLine(finished);
                }
            });
            runLine(0);

            Assert.True(StartWorld.WaitFor(() => finished == 2, 20000));
            Assert.Equal(new[] { "t 90", "f 100" }, device.Commands.ToArray());
            Assert.Equal("forward", code.State.Get("robot").item);
        }

        [Fact]
        public void TheProgramFileLiesInTheDataFolder()
        {
            Robot(out var controller);
            var (_, code) = CodeWindow(controller);

            Assert.Equal(System.IO.Path.Combine(Application.persistentDataPath, "RobotCode.json"), code.Path);
        }

        /// <summary>
        /// A robot joined to the Artec board's controller, as its scene joins them.
        /// </summary>
        private static Robot ArtecRobot()
        {
            var artec = new GameObject("Artec").AddComponent<ArtecController>();
            var robotObject = new GameObject("Artec robot");
            robotObject.SetActive(false);
            var robot = robotObject.AddComponent<Robot>();
            PreloaderScene.Set(robot, "_artecController", artec);
            robotObject.SetActive(true);
            return robot;
        }

        /// <summary>
        /// The Artec board's sketch is written from the blocks' code; the Arduino tool that would
        /// upload it is not installed here, and starting it fails as the program reports it.
        /// </summary>
        [Fact]
        public void AnArtecSketchIsWrittenAndTheMissingUploadToolIsReported()
        {
            world.Singletons(BuildConfig.Robot);
            var robot = ArtecRobot();

            Assert.ThrowsAny<System.ComponentModel.Win32Exception>(() => robot.RunOnArtec("board.LED(1);", "board.Move(FORWARD, 10);"));

            string sketch = System.IO.File.ReadAllText(Application.persistentDataPath + @"\sketch\sketch.ino");
            Assert.Contains("board.LED(1);}voidloop(void){board.Move(FORWARD,10);}", System.Text.RegularExpressions.Regex.Replace(sketch, @"\s", ""));
        }

        /// <summary>
        /// The Artec turn block writes a turn, not a move forward, into the board's sketch.
        /// </summary>
        [Fact]
        public void TheArtecTurnBlockWritesATurnIntoTheSketch()
        {
            world.Singletons(BuildConfig.Robot);
            var robot = ArtecRobot();
            var blockObject = new GameObject("turn");
            blockObject.SetActive(false);
            var turn = blockObject.AddComponent<ArtecMethodTurn>();
            PreloaderScene.Set(turn, "_class", robot);
            blockObject.SetActive(true);

            Assert.ThrowsAny<System.ComponentModel.Win32Exception>(() => turn.Run(new State(), _ => { }));

            string sketch = System.IO.File.ReadAllText(Application.persistentDataPath + @"\sketch\sketch.ino");
            Assert.Contains("board.Move(RIGHT,", System.Text.RegularExpressions.Regex.Replace(sketch, @"\s", ""));
        }

        [Fact]
        public void ARobotThatIsUnpluggedIsFoundAgain()
        {
            var robot = Robot(out var controller);
            Assert.True(StartWorld.WaitFor(() => controller.IsReady));

            // The read thread is stopped and started again on the port's failure.
            device.Dispose();
            device = new RobotDevice("done");
            TestPortController.Port = device.PortPath;

            Assert.True(StartWorld.WaitFor(() => device.Handshakes == 1, 20000));
            var replies = new System.Collections.Concurrent.ConcurrentQueue<string>();
            robot.Run("t 90", replies.Enqueue);
            Assert.True(StartWorld.WaitFor(() => replies.Contains("done")));
            Assert.Equal(new[] { "t 90" }, device.Commands.ToArray());
        }

        [Fact]
        public void ARobotPluggedInAfterTheStartIsFound()
        {
            world.Singletons(BuildConfig.Robot);
            LatePortController.Port = null;
            var controller = new GameObject("Serial").AddComponent<LatePortController>();
            // The first scans find no port at all.
            System.Threading.Thread.Sleep(700);
            Assert.False(controller.IsReady);

            device = new RobotDevice("done");
            LatePortController.Port = device.PortPath;

            Assert.True(StartWorld.WaitFor(() => controller.IsReady, 20000));
            Assert.Equal(1, device.Handshakes);
        }
    }
}
