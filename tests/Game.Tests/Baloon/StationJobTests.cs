/*
 * Tests the station's crafting project in the Obolochka build. Each test first builds a small
 * scene of save, quest and reward components and runs one frame. It then drives a two-step Project
 * through the save's game data, checking how items and energy are spent, how the step index moves
 * on and when the project clears. The last test checks that the project button shows its text when
 * the save holds an empty project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Tests.Start;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Baloon
{
    /// <summary>
    /// The station's crafting projects: a step is built from the items collected, for energy.
    /// </summary>
    [Collection("Baloon")]
    public class StationJobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own world, and Dispose
        /// tears it down afterwards.
        /// </summary>
        private readonly StartWorld world = new StartWorld();

        public void Dispose()
        {
            world.Dispose();
        }

        /// <summary>
        /// Builds an item entry of the given id and quantity, used both for step recipes and as a
        /// key for the things the save holds.
        /// </summary>
        private static MongoDbData Item(string id, int quantity) => new MongoDbData(id, quantity);

        /// <summary>
        /// A raft of two steps: a frame from 2 logs and 2 ropes for 10 energy, then the raft from the
        /// frame and a sail for 5.
        /// </summary>
        private static Project Raft() => new Project
        {
            stepIndex = 0,
            data = new ProjectData
            {
                _id = "raft",
                steps = new List<ProjectStep>
                {
                    new ProjectStep { number = 0, items = new List<MongoDbData> { Item("log", 2), Item("rope", 2) }, result = "raft_frame", energy = 10 },
                    new ProjectStep { number = 1, items = new List<MongoDbData> { Item("raft_frame", 1), Item("sail", 1) }, result = "raft", energy = 5 }
                }
            }
        };

        /// <summary>
        /// Components are added while their GameObject is inactive, so Unity runs no Awake before
        /// their private fields are set by reflection. Activating the object afterwards starts them
        /// with those fields in place. One frame is then run before the controller is returned.
        /// </summary>
        private SaveController Station()
        {
            world.Singletons(BuildConfig.Obolochka);
            var save = new GameObject("Save");
            save.SetActive(false);
            var controller = save.AddComponent<SaveController>();
            PreloaderScene.Set(controller, "productNames", new List<string> { "vnr" });
            save.SetActive(true);
            // The quest controller is added to an active object, so it starts at once and needs no
            // fields set first.
            new GameObject("Quests").AddComponent<QuestController>();
            var rewards = new GameObject("Rewards");
            rewards.SetActive(false);
            var component = rewards.AddComponent<Rewards>();
            PreloaderScene.Set(component, "window", new GameObject("Reward window"));
            PreloaderScene.Set(component, "rewardBoxes", new[] { new GameObject("Box") });
            PreloaderScene.Set(component, "images", new[] { new GameObject("Image").AddComponent<Image>() });
            rewards.SetActive(true);
            EngineLoop.Frame();
            return controller;
        }

        [Fact]
        public void ACraftingStepIsBuiltFromTheCollectedItemsForEnergy()
        {
            // The game data is read from the controller, so later checks of save.Energy see what
            // the project spent from data.energy.
            var save = Station();
            var data = save.GetGameDataFromSave;
            data.project = Raft();
            data.energy = 30;
            data.AddThing("log", 3);
            data.AddThing("rope", 2);

            // The last argument is the precision in decimal places. This step needs 2 logs and 2
            // ropes, and 3 logs and 2 ropes are held, so the expected progress is 0.95.
            Assert.Equal(0.95f, data.project.data.GetProgress(data), 3);
            Assert.True(data.project.TryCompleteProject());

            // Step 0 costs 10 energy: 30 - 10 = 20.
            Assert.Equal(20, save.Energy);
            // The step used 2 of the 3 logs, leaving 1. Both ropes were used, so the rope entry is
            // gone and GetThing returns null.
            Assert.Equal(1, data.GetThing("log").quantity);
            Assert.Null(data.GetThing("rope"));
            Assert.Equal(1, data.GetThing("raft_frame").quantity);
            Assert.Equal(1, data.project.stepIndex);
            // At step 1 the frame is held but the sail is not, so the expected progress is 0.2
            // plus half of 0.75, which is 0.575.
            Assert.Equal(0.2f + 0.75f / 2, data.project.data.GetProgress(data), 3);

            // The last step completes the project: the craft is kept and the project is cleared.
            data.AddThing("sail", 1);
            Assert.True(data.project.TryCompleteProject());
            Assert.Equal(1, data.completedProjects);
            Assert.Null(data.project.data);
            // The last step costs 5 more energy: 20 - 5 = 15.
            Assert.Equal(15, save.Energy);
        }

        [Fact]
        public void AStepIsNotBuiltWithoutAllItsItemsOrTheEnergy()
        {
            var save = Station();
            var data = save.GetGameDataFromSave;
            data.project = Raft();
            data.energy = 30;
            data.AddThing("log", 2);
            data.AddThing("rope", 1);

            // Only 1 of the 2 ropes is held, so the step is refused and no energy is taken.
            Assert.False(data.project.TryCompleteProject());
            Assert.Equal(30, save.Energy);

            data.AddThing("rope", 1);
            // All items are now held, but 5 energy is less than the step's 10, so it is refused
            // again. The logs stay at 2 and the step index stays at 0.
            data.energy = 5;
            Assert.False(data.project.TryCompleteProject());
            Assert.Equal(2, data.GetThing("log").quantity);
            Assert.Equal(0, data.project.stepIndex);
        }

        [Fact]
        public void TheProjectButtonShowsItsTextWhenTheSaveHasNoActiveProject()
        {
            var save = Station();
            // A Project made with new has no data, which is what the test treats as no active
            // project.
            save.GetGameDataFromSave.project = new Project();
            var text = new GameObject("Project text");
            text.SetActive(false);
            var button = new GameObject("Project button");
            button.SetActive(false);
            button.AddComponent<Image>();
            button.AddComponent<Button>();
            // The text object is set on the button while the button is inactive, so the component
            // has its field before it starts.
            PreloaderScene.Set(button.AddComponent<ProjectButton>(), "textFiller", text);
            button.SetActive(true);

            // The button's start-up runs on this frame, and only then is the text's state checked.
            EngineLoop.Frame();

            Assert.True(text.activeSelf);
        }
    }
}
