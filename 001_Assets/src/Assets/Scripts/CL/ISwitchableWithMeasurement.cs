/*
 * Items started and stopped with a measurement: they try start or stop with a result flag, join or
 * leave a list, and check the page.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public interface ISwitchableWithMeasurement
    {
        bool TryStart();
        bool TryStop();
        void AddSelfToList();
        void RemoveSelfFromList();
        bool IsOnCurrentPage();
    }
}
