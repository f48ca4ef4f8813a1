/*
 * On a pointer click, copies the text of the TMP_Text component on the same object into the system
 * clipboard through GUIUtility.systemCopyBuffer. It then asks LoadingProgress.instance to show the
 * data_copied message for half a second.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace CL.UI.UIMechanics
{
    /// <summary>
    /// Copies TextMeshPro object text to the clipboard and shows popup text message
    /// </summary>
    [RequireComponent(typeof(TMP_Text))]
    public class ClickToCopyText : MonoBehaviour, IPointerClickHandler
    {
        private const string DATA_COPIED_LABEL = "data_copied";
        private const float DATA_COPIED_LABEL_SHOWTIME = 0.5f;
        TMP_Text text;

        /// <summary>
        /// Caches the text component once; the RequireComponent attribute keeps a TMP_Text on this
        /// object.
        /// </summary>
        private void Awake()
        {
            text = GetComponent<TMP_Text>();
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            GUIUtility.systemCopyBuffer = text.text;
            LoadingProgress.instance.GreenProgramMessageShow(DATA_COPIED_LABEL, DATA_COPIED_LABEL_SHOWTIME, true);
        }
    }
}
