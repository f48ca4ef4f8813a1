/*
 * Computes the slide target for a vertical panel from the heights of all its children, active or
 * not, plus padding and the spacing between them.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoveVerticallUIPanelWithContent : MoveUIPanelWithContent
{
    [SerializeField]
    protected VerticalLayoutGroup verticalLayoutGroup;

    protected override Vector2 CalculateTargetPosition(DirectionMoveType direction)
    {
        var delta = 0f;
        delta += verticalLayoutGroup.padding.vertical;
        foreach (RectTransform t in content)
        {
            delta += t.sizeDelta.y + verticalLayoutGroup.spacing;
        }
        delta -= verticalLayoutGroup.spacing;

        var vect = new Vector2(0, delta);
        // Down adds the height to the current position; any other direction subtracts it, e.g. a
        // height of 300 from y 0 gives y -300 for Up.
        if (direction == DirectionMoveType.Down)
        {
            vect += panel.anchoredPosition;
        }
        else
        {
            vect = panel.anchoredPosition - vect;
        }

        return vect;
    }
}
