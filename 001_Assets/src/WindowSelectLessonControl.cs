using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class WindowSelectLessonControl : MonoBehaviour
{
    [SerializeField] private GameObject LessonButtonOpened;
    [SerializeField] private GameObject LessonButtonClosed;
    [SerializeField] private GameObject LessonButtonIra;
    [SerializeField] private GameObject WindowSelectLesson;
    [SerializeField] private ScrollRect holder;
    [SerializeField] private GameObject LessonViewPrefab;

    private const string FREE_MODE = "common_caption_13";
    private const string QUEST_TYPE = "Lesson";
    private const string DESCRIPTION_CONDITION = "QuestDescription";
    private const string SELECT_LESSON = "robots_select_lesson";

    private GameObject currentQuestLabel;

    public static WindowSelectLessonControl instance;

    public static bool Showed {get; private set;}

    private List<string> commands = new List<string>(){"forward","backward","forward_left","forward_right","turn",
    "turn_reverse","stop","horn","flashlight","light","temperature","name" };
    
    private List<string> operators = new List<string>(){"num_value","greater","less", "equal","not_equal","while","if"};

    /// <summary>
    /// This method changes the visibility state of the "WindowSelectLesson" game object.
    /// </summary>
    public void ChangeState()
    {
        if (WindowSelectLesson != null)
        {
            // The new state is the opposite of the window's current active state, and it is worked
            // out before anything else changes.
            Showed = !WindowSelectLesson.activeSelf;

            // The code is saved only when the window opens, before a lesson can be switched.
            if (Showed)  CodeEditor.Instance.SaveCodeForLesson();
            ChangeLessonsButton();
            ChangeQuestLabel();
            CodeEditor.Instance.SetButtonsForSelectLesson(Showed);
            WindowSelectLesson.SetActive(Showed);
        }
    }

    public class LessonData
    {
        internal string Name;
        internal string Description;
        internal List<string> Targets;
        internal List<string> AvalibleCommands;
        internal List<string> AvalibleOperators;
        public LessonData(string  name, string description, List<string> targets, List<string> avalibleCommands, List<string> avalibleOperators)
        {
            Name = name;
            Description = description;
            this.Targets = targets;
            AvalibleCommands = avalibleCommands;
            AvalibleOperators = avalibleOperators;
        }
    }

    /// <summary>
    /// Sets up the lesson views when the object starts.
    /// </summary>
    private void Start()
    {
        SetLessonsViews();
    }

    /// <summary>
    /// Sets the singleton instance to this object if it is not already set.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// Sets up the views for all the lessons available for the current NPC quest controller. Each lesson is represented by an instance of the "LessonViewPrefab".
    /// </summary>
    private void SetLessonsViews()
    {
        // Only lessons that are not hidden, taken from all NPCs of the current scene, get a view.
        foreach(var quest in SceneControllersContainer
            .Instance.CurrentController(QuestController.Instance.CurrentScene).SceneData.npcs.SelectMany(npcData => npcData.Quests)
            .Where(quest => quest.Value.type.Equals(QUEST_TYPE)).Where(quest => !quest.Value.hidden).ToList())
        {
            if(LessonViewPrefab != null)
            {
                GameObject lesson = GameObject.Instantiate(LessonViewPrefab, holder.content);
                lesson.GetComponent<LessonViewGUI>().SetLessonData(GetLessonData(quest.Value));

                // The quest key is captured per iteration, so each button opens its own lesson.
                lesson.GetComponentInChildren<Button>().onClick.AddListener(()=> { OnButtonClick(quest.Key); });
            }
        }
    }

    /// <summary>
    /// Gets the data of a given lesson quest.
    /// </summary>
    /// <param name="lesson">The quest data to extract information from.</param>
    /// <returns>The data of the given lesson quest.</returns>
    private LessonData GetLessonData(QuestData lesson)
    {
        List<string> targets = new List<string>();
        List<string> excludeCommands = new List<string>();
        List<string> excludeOperators = new List<string>();


        if (lesson.conditions != null)
        {
            foreach(var condition in lesson.conditions)
            {
                if (!string.IsNullOrEmpty(condition.Target))
                {
                    targets.Add(condition.Target);
                }
            }
        }

        // The first condition's Exclude list holds excluded commands; the second holds excluded
        // operators.
        if (lesson.conditions != null && lesson.conditions.Count > 0)
        {
            var commandsToExclude = lesson.conditions[0].Exclude;
            if(commandsToExclude != null)
            {
                foreach (var command in commandsToExclude)
                {
                    excludeCommands.Add(command);
                }
            }
        }

        List<string> avalibleCommands = commands.Except(excludeCommands).ToList();

        if (lesson.conditions != null && lesson.conditions.Count > 1)
        {
            var operatorsToExclude = lesson.conditions[1].Exclude;
            if(operatorsToExclude != null)
            {
                foreach (var operatorName in operatorsToExclude)
                {
                    excludeOperators.Add(operatorName);
                }
            }
        }

        // With no exclusions, only the free-mode lesson gets all operators; any other lesson gets
        // an empty operator list.
        List<string> avalibleOperators = excludeOperators.Count > 0 || lesson.name.Equals(FREE_MODE) ? operators.Except(excludeOperators).ToList() : excludeOperators;

        // First throws when there is no description condition, and conditions are used here
        // without a null check.
        string description = lesson.conditions.First(condition => condition.type.Equals(DESCRIPTION_CONDITION)).item;

        return new LessonData(lesson.name, description, targets, avalibleCommands, avalibleOperators);
    }

    /// <summary>
    /// When a lesson button is clicked, it changes the state and the current lesson of the CodeEditor.
    /// </summary>
    /// <param name="lessonId">The id of the lesson that was clicked.</param>
    private void OnButtonClick(string lessonId)
    {
        // The window is toggled before the lesson change, so the editor buttons are back to normal
        // first.
        ChangeState();        

        CodeEditor.Instance.ChangeLesson(lessonId);

    }

    /// <summary>
    /// Changes the visibility of the lesson buttons.
    /// </summary>
    private void ChangeLessonsButton()
    {
        // The open and closed buttons are flipped, not set from Showed, so they must start out in
        // opposite states.
        LessonButtonOpened.SetActive(!LessonButtonOpened.activeSelf);
        LessonButtonClosed.SetActive(!LessonButtonClosed.activeSelf);
        LessonButtonIra.SetActive(Showed);
    }
    /// <summary>
    /// Changes the text and buttons in the quest label based on the Showed value.
    /// </summary>
    private void ChangeQuestLabel()
    {
        QuestController.ShutUpEveryoneNPC();
        Text label_text = currentQuestLabel.GetComponentsInChildren<Text>()[0];
        // The second Image found in the children is taken as the label button, so this depends on
        // the order of the hierarchy.
        Button label_button = currentQuestLabel.GetComponentsInChildren<Image>()[1].GetComponent<Button>();


        // Listeners are replaced by fresh events so repeated toggles do not stack handlers.
        currentQuestLabel.GetComponent<Button>().onClick = new Button.ButtonClickedEvent();
        label_button.onClick = new Button.ButtonClickedEvent();
        if (!Showed)
        {
            // The label shows the name of the first running quest; with no running quest this
            // throws.
            label_text.text = TextForQuestlabel(QuestController.Instance.RunningQuests.ToList()[0].Quest.Data.name);

            currentQuestLabel.GetComponent<Button>().onClick.AddListener(() => QuestController.Instance.RepeatTaskQuest());
            label_button.onClick.AddListener(() => QuestController.Instance.RepeatTaskQuest());
            if (RobotMainControl.instance.SettingsWindowIsShowed)
            {
                RobotMainControl.instance.RestartAfterOptionsClose();
            }
            else
            {
                // The short delay lets the NPC reset from ShutUpEveryoneNPC before the quest is
                // spoken.
                Invoke("SayQuest", 0.1f);

            }
        }
        else
        {
            QuestController.GetNPC("IRA").StopAllCoroutines();
            label_text.text = TextForQuestlabel(SELECT_LESSON);

            currentQuestLabel.GetComponent<Button>().onClick.AddListener(() => SaySelectLesson());
            label_button.onClick.AddListener(() => SaySelectLesson());
            Invoke("SaySelectLesson", 0.1f);
        }
    }
    /// <summary>
    /// Says the current quest for the "IRA" NPC and then returns it to its delayed idle state.
    /// </summary>
    private void SayQuest()
    {
        
        QuestController.GetNPC("IRA").SayQuest(QuestController.GetNPC("IRA").DelayedIdle);
    }
    /// <summary>
    /// Says the text for the "SelectLesson" quest label for the NPC with the ID "IRA".
    /// </summary>
    public void SaySelectLesson()
    {
        QuestController.GetNPC("IRA").Say(SELECT_LESSON);
    }
    /// <summary>
    /// This method gets the text for a specific quest label from the LanguageControl singleton.
    /// </summary>
    /// <param name="index">The index for the quest label that needs to be retrieved.</param>
    /// <returns>The text for the quest label based on the given index.</returns>
    private string TextForQuestlabel(string index)
    {
        return LanguageControl.languagecontrol.GetbyIndex(index);
    }
}
