/*
 * Rebuilds a scrollable list of TaskChooseGUI items from CustomTaskData each time DataElements is
 * assigned, destroying the previous items first. UpdateList reassigns the same list to redraw it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Assets.Scripts.Naurasha
{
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
                
                if (tasksList.Count > 0)
                {
                    foreach (var task in tasksList)
                    {
                        Destroy(task.gameObject);
                    }

                    tasksList.Clear();
                }


                _dataElements = value;

                // Each element must be a CustomTaskData, because the foreach casts it.
                foreach (CustomTaskData task in _dataElements)
                {
                    var item = Instantiate(taskPrefab, transform);
                    tasksList.Add(item.GetComponent<TaskChooseGUI>());
                    tasksList[tasksList.Count - 1].SetData(task);
                    
                }

                // Only tasks in the current game language count toward the slider, so it is shown
                // once there are four or more such tasks. Its value is reset to 1 whether or not
                // it is visible.
                var tasksSum = tasksList.Count(task =>
                    task.Data._language == SettingsController.GameSettings._language);

                _slider.gameObject.SetActive(tasksSum> 3);
                _slider.value = 1;
            }
        }

        protected override void SetUp(int num = 0)
        {
          
        }

        public override void OnSliderMoves()
        {

        }

        public override int Position
        {
            get => _position;
            set => _position = value;
        }

        protected override void Bind(int pos)
        {

        }

        public void UpdateList()
        {
            DataElements = DataElements;
        }
    }
}
