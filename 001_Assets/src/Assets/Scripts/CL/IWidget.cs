/*
 * Contract for a canvas widget. It exposes its RectTransform, parent cell field, location, minimal
 * size and integer ID, and it reacts to resizes given as integer step changes of position and
 * size.
 */
using Assets.Scripts.CL.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Assets.Scripts.CL
{
    public interface IWidget
    {
        RectTransform WidgetRect { get; }

        CellField GetParentCellField();
        LocationOnCanvas GetLocation();
        Vector2 GetMinimalSize();
        void OnResizedInSteps(Vector2Int positionChange, Vector2Int sizeChange);

        int GetID ();
    }
}
