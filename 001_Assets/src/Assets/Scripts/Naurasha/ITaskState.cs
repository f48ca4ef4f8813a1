/*
 * Task state contract: Enter and Exit hooks, a next state after a pause switch, check-mode gating,
 * speed-up and break handling.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    public interface ITaskState
    {
        void Enter(Task task);
        void Exit();

        ITaskState AfterSwitchPause ();

        bool CanStartCheckMode(Task task);

        void SpeedUp();

        void OnTaskBreak();
    }
}
