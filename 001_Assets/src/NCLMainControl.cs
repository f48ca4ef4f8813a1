/*
 * Ends a game session: it clears the cell field, notifies OnExit subscribers, ends the data
 * session, stops statistics and quits after a delay.
 */
using System;
using Assets.Scripts.CL;
using Assets.Scripts.CL.Database;
using Assets.Scripts.Naurasha;

public class NCLMainControl : MainControl
{
    // Индикатор для компонентов, которые должны обработать окончание сессии до сброса объектов
    public static event Action OnExit = () => { };

    public override void ExitGame()
    {
        CanvasCL.Instance.CurrentCellField.ClearCellField();
        // Subscribers run after the field is cleared but before the repository session ends.
        OnExit();
        DataRepository.Instance.EndSession();
        Statistics.statistics.Stop();
        StartCoroutine(Statistics.DelayedQuit());
    }

    public void DownloadNewVersionApp()
    {
        UpdateNotificationControl.Instance.DownLoad();
    }
}
