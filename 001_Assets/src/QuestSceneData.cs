/*
 * Scene's NPCs and items, filtered by stage into dictionaries keyed by _id. GetState also rebuilds
 * each visible NPC's ActiveQuests from the save's quest progress before returning the NPCs and
 * items together.
 */
using System.Collections.Generic;
using System.Linq;

public class QuestSceneData : MongoDbData
{
	public List<NPCData> npcs;
	public List<ItemData> items;

	public QuestSceneState GetState(GameData gameData)
	{
		var currentNpc = CurrentNPCs(gameData.stage);
		foreach (var npc in currentNpc.Values)
		{
			npc.SetupActiveQuests(gameData.quests);
		}
		
        return new QuestSceneState()
        {
            npcs = currentNpc,
            items = CurrentItems(gameData.stage)
        };
	}
	
	/// <summary>
	/// NPCs use only the inclusive stage range, whatever their version; a null list gives null, and
	/// repeated ids make ToDictionary throw.
	/// </summary>
	public Dictionary<string, NPCData> CurrentNPCs(int stage) {
		return npcs?.Where(npc => npc.fromStage <= stage && stage <= npc.toStage)
			.ToDictionary(npc => npc._id, npc => npc);
	}

	/// <summary>
	/// Uses the stage rule of ItemData.IsActive without the save check. With fromStage 2, toStage 5
	/// and a negative version, stages 0, 1, 5 and 6 qualify.
	/// </summary>
	public Dictionary<string, ItemData> CurrentItems(int stage)
	{
		return items?.Where(item => 
			item.version >=0 ?
			item.fromStage <= stage && stage <= item.toStage
			: stage < item.fromStage || stage >= item.toStage
			)
			.ToDictionary(item => item._id, item => item);
	}
}

public class QuestSceneState
{
	public Dictionary<string, NPCData> npcs;
	public Dictionary<string, ItemData> items;
}
