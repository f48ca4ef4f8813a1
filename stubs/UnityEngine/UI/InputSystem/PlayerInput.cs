// Stand-in for the Input System: PlayerInput and InputUser, the devices paired to the player and the pairing changes reported to onChange.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Users;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private string m_DefaultControlScheme;

        private readonly List<InputDevice> pairedDevices = new List<InputDevice>();

        public IReadOnlyList<InputDevice> devices => pairedDevices;
        public string currentControlScheme { get; private set; }

        /// <summary>The player starts with the machine's mouse paired under the default scheme.</summary>
        private void Awake()
        {
            SwitchCurrentControlScheme(m_DefaultControlScheme, Mouse.current);
        }

        public TDevice GetDevice<TDevice>() where TDevice : InputDevice
        {
            return pairedDevices.OfType<TDevice>().FirstOrDefault();
        }

        /// <summary>Pairs the given devices (a null one is skipped) in place of the paired ones, reporting each change.</summary>
        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            var newDevices = devices.Where(device => device != null).ToList();
            var user = new InputUser();
            foreach (InputDevice device in pairedDevices.Except(newDevices).ToList())
            {
                pairedDevices.Remove(device);
                InputUser.Notify(user, InputUserChange.DeviceUnpaired, device);
            }
            foreach (InputDevice device in newDevices.Except(pairedDevices).ToList())
            {
                pairedDevices.Add(device);
                InputUser.Notify(user, InputUserChange.DevicePaired, device);
            }
            if (currentControlScheme != controlScheme)
            {
                currentControlScheme = controlScheme;
                InputUser.Notify(user, InputUserChange.ControlSchemeChanged, null);
            }
            return true;
        }
    }
}

namespace UnityEngine.InputSystem.Users
{
    public enum InputUserChange
    {
        DevicePaired,
        DeviceUnpaired,
        ControlSchemeChanged
    }

    public struct InputUser
    {
        public static event Action<InputUser, InputUserChange, InputDevice> onChange;

        internal static void Notify(InputUser user, InputUserChange change, InputDevice device)
        {
            onChange?.Invoke(user, change, device);
        }
    }
}
