/*
 * Field data for one sensor table cell. It adds a header flag, a close button flag, and the action
 * the close button calls with a column index. The default constructor makes a plain cell with a
 * no-op action. The label constructor sets both flags from its arguments.
 */
using System;

namespace Assets.Scripts.CL.UI
{
    public class SensorTableRowElementInputFieldData : RowElementInputFieldData
    {
        public bool WithCloseButton { get; private set; }
        public bool IsHeader { get; private set; }
        public Action<int> CloseCellAction { get; private set; } = (a) => { };

        public SensorTableRowElementInputFieldData() : base()
        {
            CloseCellAction = (a)=> { };
            WithCloseButton = false;
            IsHeader = false;
        }
        public SensorTableRowElementInputFieldData(string label, bool isHeader = false, bool withButton = false) : base(label)
        {
            SetHeaderState(isHeader);
            SetWithCloseButtonState(withButton);
        }

        public void SetCloseCellAction(Action<int> closeCellAction)
        {
            // Storing an action also turns the close button flag on.
            CloseCellAction = closeCellAction;
            WithCloseButton = true;
        }

        public void SetHeaderState(bool isHeader)
        {
            IsHeader = isHeader;
        }

        public void SetWithCloseButtonState(bool withButton)
        {
            WithCloseButton = withButton;
        }
    }
}
