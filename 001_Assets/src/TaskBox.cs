/*
 * Shows a task's label in runnedColor only when the task has started and the toggle is on,
 * otherwise in holdColor.
 */
using UnityEngine;
using UnityEngine.UI;

public class TaskBox : MonoBehaviour
{
    [SerializeField] private Text subText;   
    [SerializeField] private Toggle _toggle;

    [SerializeField] private Color runnedColor;
    [SerializeField] private Color holdColor;

    public Task task;

    /// <summary>
    /// Setting IsOn does not recolour the label; ManageTaskBox must be called afterwards.
    /// </summary>
    public bool IsOn { get => _toggle.isOn; set => _toggle.isOn = value; }

    public void ManageTaskBox()
    {
        subText.text = task.label;

        if (task.isStarted && _toggle.isOn)
        {
            subText.color = runnedColor;
        }
        else
        {
            subText.color = holdColor;
        }
    }

}
