/*
 * Opens an info window when the pointer enters this UI element, and hides it after a short delay
 * on exit, press or release. ManagerInputSystem's OnSwitchedToMouse event drives
 * SwitchToMouseHandler. When mouse input is active, that method installs a handler that opens the
 * window; otherwise it installs a no-op handler and closes any open window. Subclasses can replace
 * the opening handler by overriding SetPointerEnterLogic, and the closing by overriding
 * HideWindow.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class ObjectActivateInfo : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Reads the window's own active flag, not whether it is visible in the hierarchy.
    /// </summary>
    public bool WindowInfoIsActive => window.gameObject.activeSelf;

    [SerializeField] protected Window window;

    private ManagerInputSystem managerInputSystem;
    protected int UILayer;
    protected RectTransform rectTransform;

    protected IPointerLogicHandler pointerEnterLogic;

    protected void Awake()
    {
        Initialize();
    }

    protected virtual void OnDisable()
    {
        UnSubscribeManagerInputSystem();
    }

    protected virtual void OnEnable()
    {
        // Unity calls Awake before the first OnEnable, so Initialize has already subscribed.
        // Removing the handler first keeps it registered once instead of twice. Re-syncing here
        // picks up input-mode changes made while the object was disabled.
        UnSubscribeManagerInputSystem();
        SubscribeManagerInputSystem();
        SwitchToMouseHandler(managerInputSystem.IsSwitchedToMouse);
    }

    protected virtual void OnDestroy()
    {
        UnSubscribeManagerInputSystem();
    }

    protected virtual void Initialize()
    {
        rectTransform = GetComponent<RectTransform>();
        UILayer = LayerMask.NameToLayer("UI");
        // The singleton must already exist at this Awake. Every later subscribe and unsubscribe
        // goes through this cached reference.
        managerInputSystem = ManagerInputSystem.Instance;
        SubscribeManagerInputSystem();
        SwitchToMouseHandler(managerInputSystem.IsSwitchedToMouse);
    }

    void UnSubscribeManagerInputSystem()
    {
        managerInputSystem.OnSwitchedToMouse -= SwitchToMouseHandler;
    }

    void SubscribeManagerInputSystem()
    {
        managerInputSystem.OnSwitchedToMouse += SwitchToMouseHandler;
    }

    protected virtual void SetPointerEnterLogic()
    {
        pointerEnterLogic = new PointerEnterLogicHaveMouse(window);
    }

    /// <summary>
    /// Runs at start, on each enable and on each switch event, building a new enter handler every
    /// time.
    /// </summary>
    protected void SwitchToMouseHandler(bool activeMouse)
    {
        if (activeMouse)
            SetPointerEnterLogic();
        else
        {
            pointerEnterLogic = new PointerEnterLogicWithoutMouse();
            // Leaving mouse mode closes an open window, because the no-op handler can no longer
            // close or reopen it on hover.
            if (window.gameObject.activeSelf)
                HideWindow();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        pointerEnterLogic.PointerEnterHandler(eventData);
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        HideWindow();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HideWindow();
    }

    protected virtual void HideWindow()
    {
        // Each call adds another StopAllCoroutines entry to the window's callback.
        window.callback += StopAllCoroutines;
        // Every exit, press or release starts its own delayed hide.
        StartCoroutine(HideWindowWithDelay());
    }

    protected virtual IEnumerator HideWindowWithDelay()
    {
        // Built with 0.05 seconds and a callback that calls window.SetActive(false).
        yield return new CustomWaitForSecondsRealtime(0.05f, () => window.SetActive(false));
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        HideWindow();
    }

    /// <summary>
    /// Installed when mouse input is off, so entering the element does nothing.
    /// </summary>
    protected class PointerEnterLogicWithoutMouse : IPointerLogicHandler
    {
        public void PointerEnterHandler(PointerEventData eventData)
        {
            return;
        }
    }

    protected class PointerEnterLogicHaveMouse : IPointerLogicHandler
    {
        Window window;
        public PointerEnterLogicHaveMouse(Window window)
        {
            this.window = window;
        }
        public void PointerEnterHandler(PointerEventData eventData)
        {
            window.SetActive(true);
        }
    }

    public interface IPointerLogicHandler
    {
        void PointerEnterHandler(PointerEventData eventData);
    }
}
