/*
 * Base for components that restyle a button when its active state changes.
 */
using UnityEngine;

namespace  Assets.Scripts.CL
{
    public abstract class ButtonUpdater : MonoBehaviour
    {
        public abstract void UpdateButtonState(bool isActive);
    }
}
