/*
 * Rebuilds a scrollable list of TaskTypeGUI items each time DataElements is assigned: old items
 * are destroyed, then one taskTypePrefab is instantiated per DescriptionData element and given
 * that element. UpdateList reassigns the current list to itself to force a rebuild, and SlideUp
 * moves the slider to 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    public class ScrollListView : ListView
    {
        [SerializeField]
        protected GameObject taskTypePrefab;
        private readonly List<TaskTypeGUI> taskTypesList = new List<TaskTypeGUI>();
        public List<TaskTypeGUI> TaskTypesList => taskTypesList;

        public override List<object> DataElements
        {
            get => _dataElements;
            set
            {
                if (TaskTypesList.Count != 0)
                {
                    foreach (var task in TaskTypesList)
                    {
                        Destroy(task.gameObject);
                    }

                    TaskTypesList.Clear();
                }


                _dataElements = value;

                // The foreach casts every element to DescriptionData, so any other element type
                // throws. The two label cases overwrite val on the shared data objects themselves,
                // so the change persists in the list and on later rebuilds.
                foreach (DescriptionData task in _dataElements)
                {
                    switch (task.label)
                    {
                        case "interface_label_147":
                            task.val = "magnet";
                            break;
                        case "common_label_154":
                            task.val = "sound";
                            break;
                    }

                    var item = Instantiate(taskTypePrefab, transform);
                    TaskTypesList.Add(item.GetComponent<TaskTypeGUI>());
                    TaskTypesList[TaskTypesList.Count - 1].SetData(task);
                }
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

        public void SlideUp()
        {
            _slider.value = 1;
        }
    }
}
