/*
 * Shows no watermark, or exactly one of two: the pupil watermark while the pupil is editing,
 * otherwise the teacher watermark.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class WatermarksSwitcher : MonoBehaviour
    {
        [SerializeField] protected Image pupilModeWatermark;
        [SerializeField] protected Image teacherModeWatermark;

        public void TurnOffWatermarks()
        {
            pupilModeWatermark.gameObject.SetActive(false);
            teacherModeWatermark.gameObject.SetActive(false);
        }

        /// <summary>
        /// The two images are always set to opposite states here.
        /// </summary>
        public void SetPupilModeWatermark(bool pupilEditing)
        {
            pupilModeWatermark.gameObject.SetActive(pupilEditing);
            teacherModeWatermark.gameObject.SetActive(!pupilEditing);
        }
    }
}
