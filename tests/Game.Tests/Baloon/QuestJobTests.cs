/*
 * Each test builds a small station scene in its own StartWorld, starts one side quest for the NPC
 * "IRA" and checks what follows. Station() creates the save, the quest controller, the quest,
 * reward, audio and collect GUIs, the stage list read from STAGES and the NPC, runs one engine
 * frame and only then sets the current stage id. The tests start a quest with StartEventSideQuest
 * and finish it with FastComplete. They then check the running quests, the save's quest list and
 * things, energy and the stage number. The "Baloon" collection keeps these tests from running in
 * parallel with the robot tests, which build their worlds the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Quests;
using Game.Tests.Start;
using Player;
using UnityEngine;
using Xunit;
using static Game.Tests.Start.StartWorld;

namespace Game.Tests.Baloon
{
    /// <summary>
    /// The station's quests: an NPC's quest runs, is completed, its rewards go to the save
    /// and the quest that ends a stage moves the game to the next stage.
    /// </summary>
    [Collection("Baloon")]
    public class QuestJobTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets a fresh
        /// world, which Dispose tears down afterwards.
        /// </summary>
        private readonly StartWorld world = new StartWorld();

        public void Dispose()
        {
            world.Dispose();
        }


        /// <summary>
        /// Stage 1, where a new game starts, ends with the quest "fix_raft"; stage 2 opens nothing.
        /// </summary>
        private const string STAGES = "{\"_id\":\"station\",\"items\":[" +
            "{\"position\":1,\"item\":{\"_id\":\"s1\",\"openQuests\":[\"fix_raft\"],\"endQuest\":\"fix_raft\",\"tags\":[]}}," +
            "{\"position\":2,\"item\":{\"_id\":\"s2\",\"openQuests\":[],\"endQuest\":\"\",\"tags\":[]}}]}";

        /// <summary>
        /// Builds a quest with empty speeches, conditions and lists and the given rewards; the type
        /// "Default" is what makes the controller run it as a DefaultQuest.
        /// </summary>
        private static QuestData Quest(string id, bool hidden, params QuestData.Reward[] rewards) =>
            new QuestData(id, 0, null, "quest_label_" + id, "Default", new QuestSpeeches("", "", new List<string>(), new List<string>()),
                new List<QuestData.Condition>(), new List<string>(), new List<string>(), rewards.ToList(), "", hidden);

        /// <summary>
        /// The scene objects are created after the singletons. One frame runs before
        /// SetCurrentStageId, so the stage id is set on a controller that has already been through
        /// that frame.
        /// </summary>
        private (SaveController save, QuestController quests) Station()
        {
            world.Singletons(BuildConfig.Obolochka);
            var save = Build<SaveController>("Save", ("productNames", new List<string> { "vnr" }));
            var quests = new GameObject("Quests").AddComponent<QuestController>();
            new GameObject("Quest GUI").AddComponent<QuestGUI>();
            new GameObject("Rewards").AddComponent<Rewards>();
            Build<AudioManager>("Audio", ("sounds", new List<Sound>()));
            new GameObject("Collected").AddComponent<CollectGUIController>();
            // The stages' id "station" is the one SetCurrentStageId selects below.
            var stages = Build<GameStages>("Stages", ("id", "station"), ("_textAsset", new TextAsset(STAGES)));
            Build<GameStagesControllersContainer>("Stage lines", ("listNamedPersistables", new List<NamedPersistable> { stages }));
            // The NPC's id matches the "IRA" that each NpcQuestData names, which is how the quest
            // finds its NPC.
            Build<NPC>("IRA", ("id", "IRA"));
            EngineLoop.Frame();
            quests.SetCurrentStageId("station");
            return (save, quests);
        }

        [Fact]
        public void ACompletedQuestGivesItsRewardsAndEndsTheStage()
        {
            var (save, quests) = Station();
            // Energy is read before the quest so the test checks only what the reward adds.
            int energy = save.Energy;

            quests.StartEventSideQuest(new NpcQuestData("IRA", Quest("fix_raft", true,
                new QuestData.Reward { item = "log", quantity = 2, score = 5 },
                new QuestData.Reward { item = "energy", quantity = 15, score = 5 })));

            var running = quests.RunningQuests.Single();
            Assert.IsType<DefaultQuest>(running.Quest);
            Assert.Same(QuestController.GetNPC("IRA"), running.Quest.Npc);
            Assert.Same(running.Quest, QuestController.GetNPC("IRA").Quest);
            Assert.Contains(save.GetGameDataFromSave.quests, quest => quest._id == "fix_raft");

            // FastComplete is called on the running quest itself, so its rewards and the end of
            // the stage follow from completing it.
            running.Quest.FastComplete();

            Assert.Empty(quests.RunningQuests);
            Assert.DoesNotContain(save.GetGameDataFromSave.quests, quest => quest._id == "fix_raft");
            // The "log" reward becomes a thing with quantity 2 in the save. The "energy" reward
            // instead raises save.Energy by 15.
            Assert.Equal(2, save.GetGameDataFromSave.GetThing("log").quantity);
            Assert.Equal(energy + 15, save.Energy);
            // "fix_raft" is stage 1's endQuest, so completing it moves the game from stage 1 to
            // stage 2.
            Assert.Equal(2, quests.Stage);
        }

        [Fact]
        public void AQuestThatDoesNotEndTheStageLeavesTheGameOnIt()
        {
            var (save, quests) = Station();

            quests.StartEventSideQuest(new NpcQuestData("IRA", Quest("find_rope", true,
                new QuestData.Reward { item = "rope", quantity = 1, score = 5 })));
            quests.RunningQuests.Single().Quest.FastComplete();

            Assert.Equal(1, save.GetGameDataFromSave.GetThing("rope").quantity);
            // "find_rope" is not stage 1's endQuest, so the stage stays at 1 even though the
            // reward is still paid.
            Assert.Equal(1, quests.Stage);
        }

        [Fact]
        public void AnNpcHiddenAndShownAgainStillGetsItsQuests()
        {
            var (_, quests) = Station();
            var ira = QuestController.GetNPC("IRA");

            // Deactivating and reactivating the NPC's object must not break its link to the
            // controller: the quest started afterwards must still reach this same NPC.
            ira.gameObject.SetActive(false);
            ira.gameObject.SetActive(true);
            quests.StartEventSideQuest(new NpcQuestData("IRA", Quest("fix_raft", true)));

            Assert.Same(ira, quests.RunningQuests.Single().Quest.Npc);
            Assert.Same(quests.RunningQuests.Single().Quest, ira.Quest);
        }

        [Fact]
        public void ATestQuestWithNoTestConditionStartsWithOnePassToGo()
        {
            var (_, quests) = Station();

            // The type "Test" with an empty condition list makes the controller create a
            // TestQuest.
            quests.StartEventSideQuest(new NpcQuestData("IRA", new QuestData("pass_a_test", 0, null, "quest_label_pass_a_test", "Test",
                new QuestSpeeches("", "", new List<string>(), new List<string>()), new List<QuestData.Condition>(),
                new List<string>(), new List<string>(), new List<QuestData.Reward>(), "", true)));

            var running = quests.RunningQuests.Single();
            Assert.IsType<TestQuest>(running.Quest);
            Assert.Same(running.Quest, QuestController.GetNPC("IRA").Quest);
            var collect = CollectGUIController.Instance.PriorityCollectData();
            Assert.Equal("pass_a_test", collect.quest);
            // With no test condition given, the collect GUI still reports one pass to go out of
            // one.
            Assert.Equal(1, collect.remainQuantity);
            Assert.Equal(1, collect.quantity);
        }
    }
}
