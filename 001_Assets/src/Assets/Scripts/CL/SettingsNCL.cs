/*
 * Keeps the sloped setting as a scene singleton registered in Awake; IsSloped starts true and
 * changes only through SetIsSloped.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class SettingsNCL : MonoBehaviour
    {
        public static SettingsNCL Instance { get; private set; }

        public bool IsSloped { get; private set; } = true;

        private void Awake()
        {
            SingletonHelper.TrySetInstance<SettingsNCL, SettingsNCL>(Instance, this, (newInstance) => {Instance = newInstance;});
        }
        

        public void SetIsSloped(bool isSloped)
        {
            IsSloped = isSloped;
        }
    }
}
