/*
 * Draws one sensor table cell from a SensorRowElementData: its text, background and text colors
 * chosen by the header flag, and a close button. SetData fills the cell or hides it. Each
 * UpdateData method first writes the change into the cell's field data and then redraws from that
 * data, so data and display stay in step. The close button calls the data's CloseCellAction with
 * the cell's column coordinate.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class SensorRowElementGUI : DataHolderGUI<SensorRowElementData>
    {
        [SerializeField]
        private TextMeshProUGUI text;
        [SerializeField]
        private Button closeButton;
        [SerializeField]
        private Image imgOfCell;

        public RectTransform rectTransform;

        /// <summary>
        /// A null entry marks a spare view slot, so its text is blanked and the cell is hidden.
        /// </summary>
        public override void SetData(SensorRowElementData data)
        {
            base.SetData(data);
            if (data != null)
            {
                Init();
                ShowModel(true);
            }
            else
            {
                text.text = "";
                ShowModel(false);
            }
        }

        private void Init()
        {
            SetTextFromData();
            UpdateCellUIByStatesFromData();
        }

        public void UpdateDataAndSetText(string newText)
        {
            // The value is stored before drawing because SetTextFromData reads it back from the
            // data.
            data.RowElementInfo.SetValue(newText);
            InvokeSetTextFromData();
        }

        public void UpdateDataAndSetCloseAction(Action<int> headerCellCloseAction)
        {
            data.RowElementInfo.SetCloseCellAction(headerCellCloseAction);
        }

        public void UpdateDataAndSetCellStates(bool isHeader, bool withCloseButton)
        {
            data.RowElementInfo.SetHeaderState(isHeader);
            data.RowElementInfo.SetWithCloseButtonState(withCloseButton);
            UpdateCellUIByStatesFromData();
        }

        private void InvokeSetTextFromData()
        {
            // The label update goes through MainThreadInvoker.Invoke instead of setting the
            // TextMeshPro text directly.
            MainThreadInvoker.Invoke(() => SetTextFromData());
        }

        private void SetTextFromData()
        {
            text.text = data.RowElementInfo.Value;
        }
        
        private void UpdateCellUIByStatesFromData()
        {
            bool isHeader = data.RowElementInfo.IsHeader;
            bool withButton = data.RowElementInfo.WithCloseButton;
            SetCellAndTextColorsByState(isHeader);
            UpdateCloseButtonByState(withButton);
        }

        private void SetCellAndTextColorsByState(bool isHeader)
        {
            if (isHeader)
            {
                imgOfCell.color = ColorHelper.HexToColor("F0F0F0");
                text.color = Color.black;
            }
            else
            {
                imgOfCell.color = Color.white;
                text.color = Color.black;
            }
        }

        private void UpdateCloseButtonByState(bool withCloseButton)
        {
            // When the flag is off, hiding the button is enough; the old listener stays but cannot
            // be clicked.
            closeButton.gameObject.SetActive(withCloseButton);
            if (withCloseButton)
                SubscribeOnButtonAction();
        }

        private void SubscribeOnButtonAction()
        {
            // Listeners are cleared first, so redrawing the same cell does not stack extra calls
            // per click.
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(() =>
            {
                // The action is read from the data at click time, so a later SetCloseCellAction
                // takes effect without resubscribing.
                data.RowElementInfo.CloseCellAction.Invoke(data.CellCoordinates.X);
            });
        }
    }
}
