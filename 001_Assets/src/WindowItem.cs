/*
 * An Item on an object whose enabling counts as opening a window. On start and on each enable, it
 * offers an OpenWindow event to its terminator quests. Once QuestController exists, it registers
 * itself there.
 */
using System.Collections.Generic;
using UnityEngine;

using Assets.Scripts.Quests;


public class WindowItem : Item 
{
    // На обычный TouchZone чтобы открыть окно.
    // Окно, оно в общем.

    protected override void Awake()
    {
        base.Awake();
        model = gameObject;
    }

    protected override void Start()
    {
        base.Start();
        QuestController.Instance.CheckCurrentSceneAndExecute(OpenWindow);
    }
    
    protected override void OnEnable()
    {
        base.OnEnable();
        OpenWindow();
    }

    protected override void Link()
    {
        // Items without an id are never registered.
        if(string.IsNullOrEmpty(id)) {return;}

        // for safety
        if(QuestController.Instance==null)
        {
            // Retries every half second until QuestController.Instance is set.
            Invoke("Link", 0.5f);
            return;
        }



        QuestController.Instance.AddItem(this);
    }


    protected virtual void OpenWindow() // вызывается когда включён объект. Либо при старте сцены, либо через Show(true);
    {
        if(terminatorsQuests == null || terminatorsQuests.Count<1) {return;}

        Quest highPriorityQuest = QuestController.Instance.GetHighPriorityQuest();

        // Messages are sent only when the top-priority quest is an OpenWindowQuest among this
        // item's terminators. Iterating over a copy keeps the loop valid if AttemptToTerminate
        // changes terminatorsQuests.
        if( highPriorityQuest is OpenWindowQuest && terminatorsQuests.Contains(highPriorityQuest))
        {
            new List<Quest>(terminatorsQuests).ForEach(qst => qst.AttemptToTerminate(new Quest.Message{Sender = this, Event = Quest.Event.OpenWindow}));
        }
    }
}
