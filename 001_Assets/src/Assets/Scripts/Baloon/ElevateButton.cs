/*
 * An on-screen elevate button that also mirrors the Space key. Pressing Space sends simulated
 * submit, enter and down pointer events to the button; releasing it sends up and then either exit
 * or, if the mouse is hovering, a re-enter with the mouse's own pointer data. The pointer handlers
 * track upPressed for the left button and keep the hovering pointer in mousePointer. Each Update
 * in which upPressed is set or Space is held calls Elevate on the sensor connector, unless the GUI
 * panel is visible. Init shows and enables the button only in manual control mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Baloon
{
    public class ElevateButton : MonoBehaviour
    {
        public bool upPressed = false;
        public Button _button;

        /// <summary>
        /// Set in Awake, so it refers to the last ElevateButton that woke.
        /// </summary>
        public static ElevateButton Instance { get; private set; }
        private PointerEventData pointer;
        private PointerEventData mousePointer;
        private void Awake()
        {
            Instance = this;
            _button = GetComponent<Button>();
        }
        void Start()
        {
            Init();
        }

        public void Init()
        {
            GetComponent<Image>().enabled = SceneSensorConnector.instance.IsManualControl;
            _button.enabled = SceneSensorConnector.instance.IsManualControl;
            pointer = new PointerEventData(EventSystem.current);
        }
        void Update()
        {
            // A fresh pointer event tied to the current EventSystem is built every frame before
            // any simulated event is sent.
            pointer = new PointerEventData(EventSystem.current);

            if (BaloonGUIControl.Instance.IsVisible)
            {
                return;
            }

            // Checking upPressed keeps Space from sending a second press while the mouse already
            // holds the button.
            if (Input.GetKeyDown(KeyCode.Space) && !upPressed)
            {
                ExecuteEvents.Execute(gameObject, pointer, ExecuteEvents.submitHandler);
                ExecuteEvents.Execute(gameObject, pointer, ExecuteEvents.pointerEnterHandler);
                ExecuteEvents.Execute(gameObject, pointer, ExecuteEvents.pointerDownHandler);
            }
            else if (Input.GetKeyUp(KeyCode.Space) && upPressed)
            {
                // Skips the simulated release when the mouse is clicked in this same frame, so the
                // mouse press is not cancelled.
                if (!Input.GetKeyDown(KeyCode.Mouse0))
                {
                    ExecuteEvents.Execute(gameObject, pointer, ExecuteEvents.pointerUpHandler);
                }
                // When the mouse still hovers, a re-enter with the mouse's pointer data keeps the
                // hover state instead of exiting.
                if (mousePointer == null)
                {
                    ExecuteEvents.Execute(gameObject, pointer, ExecuteEvents.pointerExitHandler);
                }
                else
                {
                    ExecuteEvents.Execute(gameObject, mousePointer, ExecuteEvents.pointerEnterHandler);
                }
            }

            if (upPressed || Input.GetKey(KeyCode.Space))
            {
                ArcadeSensorConnector.Instance.Elevate();
            }
        }

        /// <summary>
        /// Forces the button's visual state back to released and not hovered.
        /// </summary>
        public void ReleaseButton()
        {
            ExecuteEvents.Execute(gameObject, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(gameObject, pointer, ExecuteEvents.pointerExitHandler);
        }

        public void onPointerDown(BaseEventData input)
        {
            PointerEventData pointerData = input as PointerEventData;
            if (pointerData.button == PointerEventData.InputButton.Left)
            {
                upPressed = true;
            }
        }
        public void onPointerUp(BaseEventData input)
        {
            PointerEventData pointerData = input as PointerEventData;
            if (pointerData.button == PointerEventData.InputButton.Left)
            {
                upPressed = false;
                // If Space is still held when the mouse lets go, the button is pressed again so
                // elevation continues.
                if (Input.GetKey(KeyCode.Space))
                {
                    ExecuteEvents.Execute(gameObject, pointer, ExecuteEvents.pointerEnterHandler);
                    ExecuteEvents.Execute(gameObject, pointer, ExecuteEvents.pointerDownHandler);
                }

            }
        }
        public void onPointerExit(BaseEventData input)
        {
            mousePointer = null;
            // When the pointer leaves while the button is still held, enter and down are sent
            // again so the button stays pressed.
            if (upPressed)
            {
                ExecuteEvents.Execute(gameObject, pointer, ExecuteEvents.pointerEnterHandler);
                ExecuteEvents.Execute(gameObject, pointer, ExecuteEvents.pointerDownHandler);
            }
        }
        public void onPointerEnter(BaseEventData input)
        {
            mousePointer = input as PointerEventData;
        }
    }
}
