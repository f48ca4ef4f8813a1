/*
 * Shows a task's label in a toggle row. The label is coloured as running only when TaskManager
 * reports the task as current and the toggle is on, and it is faded when blocked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class TaskBox : MonoBehaviour
    {
        public bool IsOn
        {
            get { return _toggle.isOn; }
            set { _toggle.isOn = value; }
        }

        public Task task;
        [SerializeField] private Text subText;
        [SerializeField] private Toggle _toggle;

        [SerializeField] private Color runnedColor;

        [SerializeField] private Color holdColor;

        /// <summary>
        /// 45 / 100f is 0.45, so a blocked label keeps holdColor's RGB with this alpha.
        /// </summary>
        private const float BLOCKED_TRANSPARENCY = 45 / 100f;

        public void ManageTaskBox()
        {
            // task must be set before this call, because its label is read directly.
            subText.text = task.label;

            if (TaskManager.taskManager.IsTaskCurrent(task) && _toggle.isOn)
            {
                subText.color = runnedColor;
            }
            else
            {
                subText.color = holdColor;
            }
        }

        public void ChangeTextTransparency(bool blocked)
        {
            if (blocked == true)
            {
                subText.color = new Color(holdColor.r, holdColor.g, holdColor.b, BLOCKED_TRANSPARENCY);
            }
            else
            {
                subText.color = holdColor;
            }
        }
    }
}
