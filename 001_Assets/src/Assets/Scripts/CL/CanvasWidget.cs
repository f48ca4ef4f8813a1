/*
 * Base for widgets placed on a cell-based canvas field. It holds a grid location (position and
 * size in cells) and turns it into a pixel anchoredPosition and sizeDelta through the parent
 * CellField. Init must supply that CellField before the offset, shift, bounds or content-size
 * methods run, since they call into it. SetSizeFromLocation uses the canvas's current cell field
 * instead. The widget also carries pupil-editing, security and show-in-report flags plus a
 * template label, and it logs show-in-report changes as user events.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.CL.UI;
using CL.UI.CanvasContent;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    //инструменты, размещенные на холсте не CanvasCL
    public abstract class CanvasWidget : MonoBehaviour
    {
        [SerializeField]
        protected RectTransform ownRectTransform;
        [SerializeField]
        protected ImageColorUpdater moverImageUpdater;
        /// <summary>
        /// Public and set from outside; this class never reads it.
        /// </summary>
        public InitialLocationOnCanvas LocationBeforeModification;


        [SerializeField]
        protected LocationOnCanvas location;
        public LocationOnCanvas Location { get { return location; } }
        public string TemplateLabel { get { return templateLabel; } }
        private string templateLabel = "";


        [SerializeField]
        protected bool pupilEditing = false;
        [SerializeField]
        protected List<MonoBehaviour> onlyEditorComponents;

        [SerializeField]
        protected bool isSecurityBlock = false;
        public bool IsSecurityBlock { get { return isSecurityBlock; } }

        [SerializeField]
        protected ShowInReport showInReport;
        public ShowInReport ShowInReport { get { return showInReport; } }

        public float Width { get { return ownRectTransform.rect.width; } }
        public float Height { get { return ownRectTransform.rect.height; } }

        public CellField ParentCellField { get; private set; }
        /// <summary>
        /// Location string sent with every user event this widget raises.
        /// </summary>
        const string EVENT_LOCATION = "CanvasWidget";

        public virtual void Init(CellField parentCellField)
        {
            this.ParentCellField = parentCellField;
        }

        /// <summary>
        /// Snaps the pixel position to the stored cell position, converted as an absolute block
        /// position.
        /// </summary>
        public void SetOffsetFromLocation()
        {
            Vector2 offsetInPixels = ParentCellField.CellsToPixels(Location.Position, CellField.ToPixelConversionType.BlockPositionAbsolute);
            SetOffset(offsetInPixels);
        }

        private void SetOffset(Vector2 newOffset)
        {
            ownRectTransform.anchoredPosition = newOffset;
        }

        /// <summary>
        /// The cell shift is converted as a relative shift and added to the current pixel position;
        /// Location is not updated.
        /// </summary>
        public void AddOffsetInSteps(int x, int y)
        {
            Vector2 offsetInPixels = ParentCellField.CellsToPixels(new Vector2Int(x, y), CellField.ToPixelConversionType.BlockShift);
            ownRectTransform.anchoredPosition += offsetInPixels;
        }

        public void AddOffset(Vector2 offsetToAdd)
        {
            ownRectTransform.anchoredPosition += offsetToAdd;
        }

        /// <summary>
        /// Pixel-only like AddOffset: Location stays as it was, so a later SetOffsetFromLocation
        /// returns the widget to its stored cell position.
        /// </summary>
        public void MoveByOthers(Vector2 shift)
        {
            ownRectTransform.anchoredPosition += shift;
        }

        /// <summary>
        /// After storing the location, asks the shared canvas content controller to refresh its
        /// view.
        /// </summary>
        public void SetLocationAndUpdateCanvasContent(LocationOnCanvas location)
        {
            SetLocation(location);
            CanvasContentController.Instance.UpdateView();
        }

        protected void SetLocation(LocationOnCanvas location)
        {
            this.location = location;
        }

        public void SetLocationWidth(int width)
        {
            this.location.SetWidth(width);
        }

        public void SetSecurityStatus(bool isSecurity)
        {
            this.isSecurityBlock = isSecurity;
        }

        public void SetShowInReportFlag(bool show)
        {
            // The event is logged before the flag is stored, even when the value does not change.
            SendEvent(UserEventType.EventType.ChangeShowInReportState, $"Change to {show} in {this.name}");
            this.showInReport = show ? ShowInReport.Show : ShowInReport.Hide;
        }
        /// <summary>
        /// This overload stores the status directly and logs no event.
        /// </summary>
        public void SetShowInReportFlag(ShowInReport showStatus)
        {
            this.showInReport = showStatus;
        }

        public void SetSizeFromLocation()
        {
            Vector2 sizeInPixels = CanvasCL.Instance.CurrentCellField.CellsToPixels(Location.Size, CellField.ToPixelConversionType.BlockSizeOnly);
            SetSizeFromConvertedValue(sizeInPixels);
        }

        /// <summary>
        /// The y value is negated. For example, (120, -80) yields a sizeDelta of (120, 80).
        /// </summary>
        public void SetSizeFromConvertedValue(Vector2 sizeWithInvertedY)
        {
            ownRectTransform.sizeDelta = new Vector2(sizeWithInvertedY.x, -sizeWithInvertedY.y);
        }

        public void SetTemplateLabel(string label)
        {
            templateLabel = label;
        }

        /// <summary>
        /// The x shift is added to PosX and the y shift is subtracted from PosY. For example, PosX
        /// 2 with x shift -3 gives -1, which is out of bounds. PosY 1 with y shift 2 also gives -1
        /// and is out. Only the left, right (against field width) and top edges are checked.
        /// </summary>
        public bool IsOutOfBoundsAfterShift(Vector2Int shiftInSteps)
        {
            if (location.PosX + shiftInSteps.x < 0)
            {
                return true;
            }
            if (location.GetRightPoint() + shiftInSteps.x > ParentCellField.Width)
            {
                return true;
            }
            if (location.PosY - shiftInSteps.y < 0)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Finds the smallest whole number of cells whose pixel span covers the content, adding one
        /// step at a time. If one cell shift is 30px wide and the content is 70px, the steps go 1
        /// (30), 2 (60), 3 (90), giving 3 steps and 90px. Sizes at or below 0.001 give zero steps
        /// and zero pixels. Height uses absolute values, so a negative content y works.
        /// </summary>
        protected Vector2 ContentPixelsToCanvasPixels(Vector2 contentPixelSize, out Vector2Int canvasSteps)
        {
            int widthSteps = 0;
            int heightSteps = 0;
            float widthInPixels = 0;
            float heightInPixels = 0;

            float contentHeightInPixels = Mathf.Abs(contentPixelSize.y);

            if (contentPixelSize.x > 0.001f)
            {
                do
                {
                    widthSteps++;
                    // The loop ends only once the converted span reaches the content size, so it
                    // depends on the span growing with the step count.
                    widthInPixels = ParentCellField.CellsToPixels(new Vector2Int(widthSteps, 0), CellField.ToPixelConversionType.BlockShift).x;

                } while (widthInPixels < contentPixelSize.x);
            }

            if (contentHeightInPixels > 0.001f)
            {
                do
                {
                    heightSteps++;
                    heightInPixels = Mathf.Abs(ParentCellField.CellsToPixels(new Vector2Int(0, heightSteps), CellField.ToPixelConversionType.BlockShift).y);

                } while (heightInPixels < contentHeightInPixels);

            }

            canvasSteps = new Vector2Int(widthSteps, heightSteps);

            return new Vector2(widthInPixels, heightInPixels);

        }

        public void SetPupilEditing(bool state)
        {
            this.pupilEditing = state;
        }

        public bool GetPupilEditing()
        {
            return this.pupilEditing;
        }

        private void SendEvent(UserEventType.EventType eventType, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }
    }
}
