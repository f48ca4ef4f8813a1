/*
 * Quest location that skips the base Start and instead calls SetStage on every level load,
 * subscribed only while the component is enabled.
 */
using UnityEngine;

public class BaloonQuestLocation : QuestLocation
{
    protected override void Start()
    {
    }

    private void OnEnable()
    {
        LevelController.OnLevelLoaded += SetStage;
    }

    private void OnDisable()
    {
        LevelController.OnLevelLoaded -= SetStage;
    }

    protected override void ResetToStage(int stage)
    {
        // A negative stage has no reset target, so the current stage is reapplied to all staged
        // GUI before ChangeStage is called.
        if (stage < 0)
        {
            QuestController.Instance.SetStageForAllStagedGui(QuestController.Instance.Stage);
            QuestController.Instance.ChangeStage();
            return;
        }

        QuestController.Instance.ResetStageTo(stage);
    }
}
