/*
 * Base for sliding a panel by the size of its content. The show and close buttons start a
 * coroutine that eases panel.anchoredPosition toward a target, which the subclass computes for the
 * current direction. Buttons are disabled while the panel moves and re-enabled when the move ends.
 * Depending on HideOpenButtonAfterOpening, the show button is either hidden while the panel is
 * open or merely disabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class MoveUIPanelWithContent : MonoBehaviour
{
    [SerializeField]
    protected RectTransform panel;
    [SerializeField]
    protected RectTransform content;

    [SerializeField]
    protected DirectionMoveType showDirection;
    [SerializeField]
    protected DirectionMoveType closeDirection;

    [SerializeField]
    protected Button showButton;
    [SerializeField]
    protected Button closeButton;

    [SerializeField]
    protected bool HideOpenButtonAfterOpening = true;
    [Range(0.1f, 1f)]
    [SerializeField]
    protected float animationTime = 0.1f;
    [Range(0.1f,1f)]
    [SerializeField]
    protected float minDifferenceToShowButtons = 0.1f;

    /// <summary>
    /// Direction of the latest move; Move reads it to compute the target, and ActiveButtons
    /// compares it with showDirection.
    /// </summary>
    protected DirectionMoveType currentDirection;

    protected Coroutine _moveCoroutine;

    public enum DirectionMoveType
    {
        Left,
        Right,
        Up,
        Down
    }

    private void Awake()
    {
        SubscribeButtons();
        ActiveButtons(true);
    }

    protected virtual void SubscribeButtons()
    {
        showButton.onClick.AddListener(() => StartMove(showDirection));
        closeButton.onClick.AddListener(() => StartMove(closeDirection));
    }

    protected virtual void ActiveButtons(bool active)
    {
        if (!HideOpenButtonAfterOpening)
        {
            // The show button stays disabled while a move runs, and afterwards while the panel
            // is shown.
            showButton.enabled = active && !(currentDirection == showDirection);
        }
        else
        {
            showButton.enabled = active;
        }
        closeButton.enabled = active;
    }

    protected virtual void ShowButtons(DirectionMoveType direction)
    {
        if (!HideOpenButtonAfterOpening)
        {
            return;
        }

        // Opening hides the show button; any other direction brings it back.
        if (direction == showDirection)
        {
            showButton.gameObject.SetActive(false);
        }
        else
        {
            showButton.gameObject.SetActive(true);
        }
    }

    protected abstract Vector2 CalculateTargetPosition(DirectionMoveType direction);

    protected void StartMove(DirectionMoveType direction)
    {
        ActiveButtons(false);
        currentDirection = direction;
        // When opening, the show button is hidden as soon as the move starts; when closing, it
        // reappears only near the end of the animation.
        if (direction == showDirection)
        {
            ShowButtons(direction);
        }

        _moveCoroutine = StartCoroutine(Move());
    }

    private IEnumerator Move()
    {
        float timeAnim = 0;
        // The target is fixed when the move begins, so the panel moves by one content size from
        // where it stood at that moment.
        var targetPosition = CalculateTargetPosition(currentDirection);

        var wait = new WaitForEndOfFrame();
        while (timeAnim <= animationTime)
        {
            timeAnim += Time.deltaTime;
            // Lerping from the current position with a growing fraction gives an ease-out. On the
            // last pass the fraction is at least 1, which Lerp clamps, so the panel ends exactly
            // on the target.
            panel.anchoredPosition = Vector2.Lerp(panel.anchoredPosition, targetPosition, timeAnim / animationTime);
            yield return wait;
            // Checked after each frame, e.g. with animationTime 0.3 and minDifferenceToShowButtons
            // 0.1, the button state is updated once timeAnim falls within 0.2..0.4.
            if (Mathf.Abs(timeAnim - animationTime) <= minDifferenceToShowButtons)
            {
                ShowButtons(currentDirection);
            }
        }

        // Buttons are re-enabled only after the loop; with HideOpenButtonAfterOpening off, the
        // show button stays disabled while the panel is open.
        ActiveButtons(true);
    }
}
