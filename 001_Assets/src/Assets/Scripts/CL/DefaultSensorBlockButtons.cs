/*
 * Holds inspector-assigned references to a sensor block's attach, detach, attach-in-new-sub-block
 * and parameter-opening buttons, and exposes the attach, detach and parameter-opener buttons as
 * read-only properties.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class DefaultSensorBlockButtons : MonoBehaviour
    {
        [SerializeField] private ButtonWithExtendedGUIUpdate attachmentButton;
        [SerializeField] private ButtonWithExtendedGUIUpdate detachmentButton;
        [SerializeField] private ButtonWithExtendedGUIUpdate attachmentButtonInNewSubBlock;
        [SerializeField] private Button sensorParameterOpener;

        public ButtonWithExtendedGUIUpdate AttachmentButton => attachmentButton;
        
        public ButtonWithExtendedGUIUpdate DetachmentButton => detachmentButton;

        public Button SensorParameterOpener => sensorParameterOpener;
    }
}
