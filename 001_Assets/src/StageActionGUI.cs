/*
 * StagedGUI that calls onStart when the stage first reaches actionStage and onEnd when it moves
 * above actionStage straight from it, comparing against the previous stage.
 */
using System;
using UnityEngine;

public class StageActionGUI : StagedGUI
{
    [SerializeField] protected int actionStage;
    protected Action onStart;
    protected Action onEnd;
    protected int previousStage = -1;

    public override void OnStageChanged(int stage)
    {
        base.OnStageChanged(stage);
        if (stage == actionStage && previousStage != actionStage)
            onStart();
        else if (previousStage == actionStage && stage > actionStage) onEnd();

        previousStage = stage;
    }
}
