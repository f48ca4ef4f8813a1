/*
 * Computes the slide target for a horizontal panel from the widths of its active children.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoveHorizontalUIPanelWithContent : MoveUIPanelWithContent
{
    [SerializeField]
    protected HorizontalLayoutGroup horizontalLayoutGroup;

    protected override Vector2 CalculateTargetPosition(DirectionMoveType direction)
    {
        var delta = 0f;
        // Width is the padding plus each active child's width and spacing, minus one trailing
        // spacing, e.g. padding 20, two 100-wide children and spacing 10 give 20+110+110-10 = 230.
        delta += horizontalLayoutGroup.padding.horizontal;
        foreach (RectTransform t in content)
        {
            if (t.gameObject.activeSelf)
            {
                delta += t.sizeDelta.x + horizontalLayoutGroup.spacing;

            }
        }
        delta -= horizontalLayoutGroup.spacing;

        var vect = new Vector2(delta, 0);
        if (direction == DirectionMoveType.Left)
        {
            // Left adds the width to the current position; any other direction subtracts it.
            vect += panel.anchoredPosition;
        }
        else
        {
            vect = panel.anchoredPosition - vect;
        }

        return vect;
    }
}
