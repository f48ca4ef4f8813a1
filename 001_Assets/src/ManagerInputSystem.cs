/*
 * Tracks whether the player is using mouse or touch and announces each change through
 * OnSwitchedToMouse. Awake sets the static Instance and picks a touch checker by whether a
 * touchscreen exists at that moment. OnEnable subscribes to InputUser pairing changes and seeds
 * the mouse flag from PlayerInput's devices. Each Update polls the checker, which reports touch
 * start and end, while mouse pair and unpair events set the flag directly.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.InputSystem.Users;
using UnityEngine.Events;

[RequireComponent(typeof(PlayerInput))]
public class ManagerInputSystem : MonoBehaviour
{
    [SerializeField]
    private PlayerInput playerInput;
    private ICheckerTouch checkTouch;
    private bool isSwitchedToMouse;
            
    [Tooltip("Чтобы отрисовывалось окно с информацией, нужно расскоментить строчку кода в Update")]
    [SerializeField]
    private bool activeDebugMode;
    [SerializeField]
    private GameObject debugCanvas;
    [SerializeField]
    private TMP_Text debugText;

    public static ManagerInputSystem Instance
    {
        get;
        private set;
    }

    public bool IsSwitchedToMouse
    {
        // The stored flag is reported only while no touch is active and PlayerInput has no
        // Touchscreen; for example, stored true with a paired touchscreen still reads false.
        get => isSwitchedToMouse && !HaveTouch && playerInput.GetDevice<Touchscreen>() == null;
        protected set => isSwitchedToMouse = value;
    }

    public bool HaveTouch { get; protected set; }

    /// <summary>
    /// Starts with an empty handler so it can be invoked without a null check, even with no
    /// subscribers.
    /// </summary>
    public event Action<bool> OnSwitchedToMouse = (bool a) => { };

    /// <summary>
    /// Rebuilds the whole debug text on each call from the flags, every PlayerInput device with its
    /// added and enabled state, and global versus PlayerInput mouse and touchscreen presence; with
    /// debug mode off it only hides the canvas.
    /// </summary>
    private void ShowDebugInfo()
    {
        if (!activeDebugMode)
        {
            debugCanvas.SetActive(false);
            return;
        }
        else
        {
            if (!debugCanvas.activeSelf)
            {
                debugCanvas.SetActive(true);
            }
        }

        string debugInfo = "Have Touch: " + HaveTouch + "\nIs Switched To Mouse: " + IsSwitchedToMouse + "\nDevices:\n";
        var devices = playerInput.devices;
        foreach (var device in devices)
        {
            debugInfo += device.displayName + ", added: " + device.added + ", enabled: " + device.enabled + "\n";
        }
        debugInfo += "\nHave mouse: current = " + (Mouse.current != null) + ", from player input = " + (playerInput.GetDevice<Mouse>() != null) + "\n\n";
        debugInfo += "Have TouchScreen: current = " + (Touchscreen.current != null) + ", from player input = " + (playerInput.GetDevice<Touchscreen>() != null) + "\n";

        debugInfo += "\nPlayer input scheme: " + playerInput.currentControlScheme;

        debugText.text = debugInfo;
    }

    private void Awake()
    {
        // A second instance normally destroys its own GameObject and skips Initialize; when
        // PreloaderContent.outOfAccount is set, the newer instance replaces the old one instead.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            if (PreloaderContent.outOfAccount)
            {
                Instance = this;                
            }
            else
            {
                Debug.LogError("Have duplicate ManagerInputSystem on object " + gameObject.name + "!");
                Destroy(gameObject);
                return;
            }
        }

        Initialize();
    }
    private void OnEnable()
    {
        SuscribeInputUser();
        // Seeds the flag from whether a Mouse is among PlayerInput's devices; no event is raised
        // here.
        IsSwitchedToMouse = playerInput.GetDevice<Mouse>() != null;
    }

    private void Update()
    {
        // The callback runs only on frames where the touch state flips: touch start sets the
        // stored mouse flag false, touch end sets it true, and listeners are told either way.
        checkTouch.Check((bool activeTouch) =>
        {
            HaveTouch = activeTouch;
            IsSwitchedToMouse = !HaveTouch;
            OnSwitchedToMouse(IsSwitchedToMouse);
        });
    }
    private void OnDisable()
    {
        UnSuscribeInputUser();
    }

    private void OnDestroy()
    {
        UnSuscribeInputUser();
    }

    private void Initialize()
    {
        // Checked once, so a touchscreen that appears after Awake is not polled.
        checkTouch = Touchscreen.current == null ? new WithoutTouchScreen() : new WithTouchScreen(playerInput);
    }

    private void UnSuscribeInputUser()
    {
        InputUser.onChange -= ChangedDevicePairedHandler;
    }

    private void SuscribeInputUser()
    {
        InputUser.onChange += ChangedDevicePairedHandler;
    }

    private void ChangedDevicePairedHandler(InputUser user, InputUserChange type, InputDevice device)
    {
        // Pairing a mouse sets the flag true, and any other change for a mouse sets it false;
        // listeners are notified each time.
        if (device is Mouse)
        {
            IsSwitchedToMouse = type == InputUserChange.DevicePaired;
            OnSwitchedToMouse(IsSwitchedToMouse);
        }
    }

    public interface ICheckerTouch
    {
        void Check(Action<bool> switchedToTouch);
    }

    public class WithoutTouchScreen : ICheckerTouch
    {
        public void Check(Action<bool> switchedToTouch) { }
    }

    public class WithTouchScreen : ICheckerTouch
    {
        private const string TOUCH_CONTROLS = "Touch";

        /// <summary>
        /// Touch state from the previous Check, so the callback fires only on transitions.
        /// </summary>
        private bool hasBeforeTouch;
        private PlayerInput playerInput;

        public WithTouchScreen(PlayerInput playerInput)
        {
            this.playerInput = playerInput;
        }


        public void Check(Action<bool> switchedToTouch)
        {
            bool haveTouch = Input.touchCount > 0;
            if (haveTouch && !hasBeforeTouch)
            {
                // Only on the first frame a touch appears does PlayerInput switch to the "Touch"
                // scheme, before listeners are notified.
                playerInput.SwitchCurrentControlScheme(TOUCH_CONTROLS, Touchscreen.current);
                switchedToTouch?.Invoke(haveTouch);

                hasBeforeTouch = true;
            }
            else if (!haveTouch && hasBeforeTouch)
            {
                switchedToTouch?.Invoke(haveTouch);
                hasBeforeTouch = false;
            }
        }
    }
}
