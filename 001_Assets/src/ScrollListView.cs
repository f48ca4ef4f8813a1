/*
 * Scroll list of task types that rebuilds all child entries whenever DataElements is assigned. Old
 * instances are destroyed, then one prefab instance per element is created and filled. Position,
 * binding and slider handling do nothing here, and UpdateList reruns the setter.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Прокручиваемый список
/// </summary>
public class ScrollListView : ListView
{
    [SerializeField]
    protected GameObject taskTypePrefab;

    private readonly List<TaskTypeGUI> taskTypesList = new List<TaskTypeGUI>();

    public List<TaskTypeGUI> TaskTypesList => taskTypesList;

    public override List<object> DataElements
    {
        get
        {
            return _dataElements;
        }
        set
        {
            if(TaskTypesList.Count != 0)
            {
                foreach (var task in TaskTypesList)
                {
                    Destroy(task.gameObject);
                }
                TaskTypesList.Clear();
            }

            _dataElements = value;
            // Each element must be a DescriptionData, or the cast in the foreach throws. Two
            // specific labels get their val overwritten before display.
            foreach (DescriptionData taskType in _dataElements)
            {

                if(taskType.label == "interface_label_147")
                {
                    taskType.val = "magnet";
                }
                else if(taskType.label == "common_label_154")
                {
                    taskType.val = "sound";
                }

                GameObject newTask = Instantiate(taskTypePrefab, transform);
                // The component is taken from the new instance, so the prefab must carry a
                // TaskTypeGUI for SetData to work.
                TaskTypesList.Add(newTask.GetComponent<TaskTypeGUI>());
                TaskTypesList[TaskTypesList.Count - 1].SetData(taskType);
            }
            
        }
    }

    /// <summary>
    /// Метод установки, необходимый для класса, выполнены в блоке Awake
    /// </summary>
    protected override void SetUp(int num = 0) { }

    public override void OnSliderMoves() { }



    public override int Position { get => _position; 
        set {
            _position = value;
        } }

    /// <summary>
    /// Не используется
    /// </summary>
    protected override void Bind(int pos) { }


    /// <summary>
    /// Обновить задания
    /// </summary>
    public void UpdateList()
    {
        // Reassigning the same list runs the setter again, destroying and recreating every entry.
        DataElements = DataElements;
    }

    public void SlideUp()
    {
        _slider.value = 1;
    }
}
