/*
 * On-screen direction pad button that feeds its direction to PadFlyController. Update mirrors
 * whether the left mouse button is held. A held pointer sliding onto the button therefore counts
 * as a press, and sliding off counts as a release. The Button's own pressed look is driven by
 * hand.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PadButtonScript : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    [SerializeField]
    private Button button;

    [SerializeField]
    private Vector2 direction;

    private bool buttonPressed = false;

    private void Update()
    {
        if (Input.GetMouseButton(0))
        {
            buttonPressed = true;
        }
        else
        {
            buttonPressed = false;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (buttonPressed)
        {
            OnPointerDown(eventData);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        PadFlyController.Instance.ControlButtonsDown(direction);

        if (buttonPressed)
        {
            button.OnPointerDown(eventData);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        PadFlyController.Instance.ControlButtonsUp();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (buttonPressed)
        {
            button.OnPointerUp(eventData);
            // On exit with the mouse still held, both the visual release and the controller
            // release are sent here. An ordinary lift arrives through OnPointerUp instead.
            OnPointerUp(eventData);
        }
    }
}
