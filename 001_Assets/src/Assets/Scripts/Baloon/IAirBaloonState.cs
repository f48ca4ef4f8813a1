/*
 * Contract for one state of the air balloon controller, with enter and exit hooks, per-frame GUI
 * and update calls, and sensor connect and disconnect callbacks.
 */
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public interface IAirBaloonState
    {
        void Enter();
        void ExecuteInBaloonGUI();
        void OnUpdateAirBaloonController();
        void Exit();
        void OnSensorConnect();
        void OnSensorDisconnect();
    }
}
