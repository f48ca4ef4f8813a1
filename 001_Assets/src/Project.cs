/*
 * Tracks the player through one multi-step crafting project, where data is the current ProjectData
 * and stepIndex the step reached, and -1 with null means no project. TryCompleteProject checks the
 * current step's required things and energy and consumes them. It then finishes the project or
 * advances to the next step, and shows the step's result as a reward. Progress is written through
 * SaveController's GameData, and the reward goes through Rewards.Instance.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class Project
{
    public int stepIndex;
    public ProjectData data;
    
    /// <summary>
    /// True with no current step (-1) and on the final step; with 3 steps, index 2 is last.
    /// </summary>
    [JsonIgnore]
    public bool IsLastStep => stepIndex == -1 || stepIndex == data.steps.Count - 1;

    [JsonIgnore]
    public ProjectStep CurrentStep
    {
        get
        {
            if (data?.steps != null && stepIndex >=0 && stepIndex < data.steps.Count)
                return data.steps[stepIndex];

            return null;
        }
    }

    public override string ToString()
    {
        return $"step: {stepIndex}, data: {(data == null ? "null" : data._id)}";
    }
    
    /// <summary>
    /// Scratch list that each TryCompleteProject call refills with the items the step will consume.
    /// </summary>
    private List<MongoDbData> projectItems = new List<MongoDbData>();
    public Project()
    {
        stepIndex = -1;
        data = null;
    }

    public void SetStepIndex(int value)
    {
        stepIndex = value;
    }

    public int GetStepIndex()
    {
        return stepIndex;
    }

    public void NextStep()
    {
        stepIndex += 1;
    }

    /// <summary>
    /// Takes the project at position completedProjects + 1 from the current stage set's controller;
    /// data becomes null when none qualifies.
    /// </summary>
    public void SetData(int completedProjects, int stage)
    {     
        data = ProjectsControllersContainer.Instance
            .CurrentController(QuestController.Instance.CurrentGameStagesId)
            .GetCurrentProject(completedProjects, stage);
    }

    /// <summary>
    /// CurrentStep must be non-null before calling. Every required item is checked against the
    /// saved quantity, with the item's version as the needed count, and the call returns false
    /// before anything is removed if one falls short. For example, a need of 3 with 2 held fails.
    /// </summary>
    public bool TryCompleteProject()
    {
        projectItems.Clear();
        foreach (var item in CurrentStep.items)
        {
            var thingData = SaveController.Instance.GetGameDataFromSave.GetThing(item._id);
            if(thingData != null && thingData.quantity >= item.version)
                projectItems.Add(item);
            else
                return false;
        }
        
        // Energy is consumed only after every item check has passed.
        if(!Rewards.Instance.ConsumeEnergy(CurrentStep.energy))
            return false;

        // The result is read here because advancing the step or clearing data below changes
        // CurrentStep.
        var stepResult = CurrentStep.result;

        // On the Taldania build the items are not removed and the project is not advanced or
        // cleared, though on a last step the craft is still recorded and the reward is still
        // shown.
        if(VersionController.Instance.Build != Build.Taldania)
            SaveController.Instance.GetGameDataFromSave.RemoveThings(projectItems);

        if (IsLastStep)
        {
            CompleteCurrentProject();
            if(VersionController.Instance.Build != Build.Taldania)
                ClearData();
        }
        else
        {
            if(VersionController.Instance.Build != Build.Taldania)
                AddCurrentStepThing();
        }

        // The reward is one unit of the step's result with a score of 100.
        var rewards = new List<QuestData.Reward>()
            {new QuestData.Reward() {item = stepResult, quantity = 1, score = 100}};
        
        Rewards.Instance.Show(ref rewards, () => { }, EnergyRewardType.None);

      return true;
    }

    /// <summary>
    /// Must run before ClearData, since it reads CurrentStep.result.
    /// </summary>
    private void CompleteCurrentProject()
    {
        SaveController.Instance.GetGameDataFromSave.AddCraft(CurrentStep.result);
        QuestController.Instance.ReportGotThing(null);
        SaveController.Instance.GetGameDataFromSave.completedProjects += 1;
    }
    
    /// <summary>
    /// Adds the step's result as a thing and then moves on to the next step.
    /// </summary>
    private void AddCurrentStepThing()
    {
        SaveController.Instance.GetGameDataFromSave.AddThing(CurrentStep.result,1);
        stepIndex += 1;
    }

    public void ClearData()
    {
        data = null;
        stepIndex = -1;
    }
}
