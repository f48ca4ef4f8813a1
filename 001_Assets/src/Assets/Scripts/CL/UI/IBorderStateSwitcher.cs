/*
 * Internal contract for switching a border to an on or off state.
 */
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    interface IBorderStateSwitcher
    {
        void SetNewState(bool state);
    }

}
