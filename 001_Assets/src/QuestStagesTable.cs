/*
 * After Unity deserializes the stage array, builds a dictionary from each array index to that
 * stage's quest set.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
	public class QuestStagesTable: ISerializationCallbackReceiver
	{
		[SerializeField] internal GameStageData[] stages;
		public Dictionary<int, HashSet<string>> Stages { get; private set; }

		public void OnBeforeSerialize() {
			
		}

		public void OnAfterDeserialize() {
			Stages = new Dictionary<int, HashSet<string>>();
			// Keys are array positions starting at 0, and the values are the same set instances as
			// each stage's Quests, not copies.
			for (var i = 0; i < stages.Length; i++)
			{
				Stages.Add(i, stages[i].Quests);
			}
		}
	}
