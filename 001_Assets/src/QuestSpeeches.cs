/*
 * Dialogue for a quest: the quest text, the reply, and lists of idle and reaction lines. Both
 * constructors copy the two lists, so the source and both lists must be non-null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class QuestSpeeches {
	public string quest;
	public string reply;

	public List<string> idle;
	public List<string> reactions;

	public QuestSpeeches(QuestSpeeches questSpeeches) {
		quest = questSpeeches.quest;
		reply = questSpeeches.reply;
		idle = new List<string>(questSpeeches.idle);
		reactions= new List<string>(questSpeeches.reactions);
	}

	[JsonConstructor]
	public QuestSpeeches(string quest, string reply, List<string> idle, List<string> reactions) {
		this.quest = quest;
		this.reply = reply;
		this.idle = new List<string>(idle);
		this.reactions= new List<string>(reactions);
	}
}
