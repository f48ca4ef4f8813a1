/*
 * Expedition task manager that, after the base setup, marks as skipped every task missing from the
 * level's task list, then starts an endless pair of coroutines that watch the current sensor's
 * connection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Naurasha;


public class ExpeditionTaskManager : TaskManager
{
    protected override void Start()
    {
        base.Start();
        // The base start runs first, since the tasks and currentTask used below come from it.
        SetNotSkippedTasks(ExpeditionMainControl.instance.LevelTasks);
        StartCoroutine(WaitConnected());
    }

    private IEnumerator WaitConnected()
    {
        // Each wait starts the other when it ends, so the two alternate between the disconnected
        // and connected predicates for as long as the component lives, with no other effect.
        yield return new CustomWaitForBoolean(() =>
            !SensorsController.TypedInstance.IsCurrentSensorConnected()
        );
        
        StartCoroutine(WaitDisconnected());
    }
    
    private IEnumerator WaitDisconnected()
    {
        yield return new CustomWaitForBoolean(() =>
            SensorsController.TypedInstance.IsCurrentSensorConnected()
        );
        
        StartCoroutine(WaitConnected());
    }
    
    private void SetNotSkippedTasks(List<string> ids)
    {
        // A null or empty list leaves every skip flag unchanged and also skips the reset.
        if (ids == null || ids.Count == 0)
        {
            return;
        }
        
        foreach (var task in tasks)
        {
            // For ids a and c and tasks a, b and c, only b is marked as skipped.
            task.isSkip = !ids.Contains(task.ID);
        }

        currentTask.ResetActualTasks();
    }
}
