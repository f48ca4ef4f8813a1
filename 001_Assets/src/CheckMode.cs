/*
 * Runs a task that waits for the sensor to be connected. If it is already connected at start,
 * OnStop runs at once. Otherwise the boy says the first line, then waits waitTime seconds in real
 * time before moving to the next task. OnStop says the second line, and its completion runs the
 * next task. Result records success from the connection state at that moment.
 */
using System.Collections;
using UnityEngine;

public class CheckMode : Task
{
    public float waitTime = 10;
    private bool sayLong = false;

    public override float taskTime
    {
        get { return 10; }
    }

    public override float[] taskTimes
    {
        get { return new float[] { 10 }; }
    }

    public override bool isSuccessfull
    {
        get; protected set;
    }

    protected override void Result()
    {
        // Success reflects only whether the sensor is connected when the result is taken.
        isSuccessfull = SensorsController.sensorsController.CurrentSensor.IsConnected;
        _exitType = BaseTaskBreaker.ExitType.TimePassed;
        base.Result();
    }

    protected override int resourceCount
    {
        get { return 3; }
    }

    public static TaskData GetStaticData()
    {
        return new TaskData(TYPE_CHECK_MODE, "common_caption_15", new string[] {"temperature_speech_66", "temperature_speech_67", "temperature_speech_2"}, TYPE_CHECK_MODE);
    }

    protected override void OnStart()
    {
        if (SensorsController.sensorsController.CurrentSensor.IsConnected)
        {
            OnStop();
            return;
        }
        
        if (sayLong)
        {
            Say(_infos[0], FinishClip1);
            sayLong = false;
        }
        else
        {
            Say(_infos[0], FinishClip1);
            sayLong = true;
        }
    }

    private void FinishClip1()
    {
        // Unsubscribes itself so it runs once per spoken line.
        Boy.boy.OnSayComplete -= FinishClip1;
        CancelInvoke();
        StopAllCoroutines();
        // Started by name so that StopCoroutine in OnBreak can cancel the pending wait.
        StartCoroutine("delayedBoy_OnSayComplete", waitTime);
    }

    /// <summary>
    /// Вызывается если датчик подключился
    /// </summary>
    public override void OnStop()
    {
        CancelInvoke();
        Say(_infos[1], boy_OnSayComplete);
    }

    protected override void OnBreak()
    {
        Boy.boy.OnSayComplete -= FinishClip1;
        // Both handlers are removed so a broken task cannot go on to run the next task.
        Boy.boy.OnSayComplete -= boy_OnSayComplete;
        CancelInvoke();
        Boy.boy.StopSaying();
        StopCoroutine("delayedBoy_OnSayComplete");
    }

    private void boy_OnSayComplete()
    {
        CancelInvoke();
        Boy.boy.OnSayComplete -= boy_OnSayComplete;
        TaskManager.taskManager.RunNextTask();
    }

    private IEnumerator delayedBoy_OnSayComplete(float startDelay)
    {
        yield return new CustomWaitForSecondsRealtime(startDelay, boy_OnSayComplete);
    }
}
