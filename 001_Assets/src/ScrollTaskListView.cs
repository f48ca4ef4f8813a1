/*
 * Scroll list of custom tasks that rebuilds every child from scratch on each DataElements
 * assignment. After rebuilding, it shows the slider only when more than three entries match the
 * current game language, then sets the slider to 1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Прокручиваемый список
/// </summary>
public class ScrollTaskListView : ListView
{ 
    [SerializeField]
    protected GameObject taskPrefab;

    private readonly List<TaskChooseGUI> tasksList = new List<TaskChooseGUI>();

    public List<TaskChooseGUI> TasksList => tasksList;

    public override List<object> DataElements
    {
        get => _dataElements;
        set
        {
            if (tasksList.Count != 0)
            {
                foreach (var task in tasksList)
                {
                    Destroy(task.gameObject);
                }
                tasksList.Clear();
            }

            _dataElements = value;
            // Elements must be CustomTaskData; each gets its own TaskChooseGUI instance, kept in
            // list order.
            foreach (CustomTaskData task in _dataElements)
            {
                GameObject newTask = Instantiate(taskPrefab, transform);

                tasksList.Add(newTask.GetComponent<TaskChooseGUI>());
                tasksList[tasksList.Count - 1].SetData(task);
            }

            // Example: with five tasks, two of them in the current language, the count is 2 and
            // the slider is hidden; four matching tasks would show it.
            int curLangElementCount = tasksList.Count(task => task.Data._language == SettingsController.GameSettings._language);
            _slider.gameObject.SetActive(curLangElementCount > 3);
            _slider.value = 1;

        }
    }

    /// <summary>
    /// Метод установки, необходимый для класса, выполнены в блоке Awake
    /// </summary>
    protected override void SetUp(int num = 0) { }

    public override void OnSliderMoves() { }



    public override int Position
    {
        get => _position;
        set
        {
            _position = value;
        }
    }


    /// <summary>
    /// Не используется
    /// </summary>
    protected override void Bind(int pos) { }

    /// <summary>
    /// Обновить задания
    /// </summary>
    public void UpdateList()
    {
        DataElements = DataElements;
    }
}
