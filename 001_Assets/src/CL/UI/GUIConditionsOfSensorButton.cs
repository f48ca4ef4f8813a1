/*
 * Immutable pair of flags, chosen and attached, set once through the constructor.
 */
using UnityEngine.Events;

namespace CL.UI
{
    public struct GUIConditionsOfSensorButton
	{
        public readonly bool IsChosen;
        public readonly bool IsAttached;

        public GUIConditionsOfSensorButton(bool isChosen, bool isAttached)
        {
            IsChosen = isChosen;
            IsAttached = isAttached;
        }
	}
}
