/*
 * Rebuilds a scrollable list of MeasurementBorderGUI items from a list of data objects, destroying
 * the previous items on each assignment and showing the slider only for long lists. It reuses the
 * inherited taskTypePrefab but keeps its own item list, so the base setter and TaskTypesList are
 * not used here, and the slider-related overrides are empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    public class BorderScrollListView : ScrollListView
    {
        [SerializeField] private GameObject noSoundSelected;
        private readonly List<MeasurementBorderGUI> taskBordersList = new List<MeasurementBorderGUI>();
        public List<MeasurementBorderGUI> TaskBordersList => taskBordersList;

        /// <summary>
        /// Each element goes to SetData as a plain object. With five or more items the slider is
        /// shown and moved to 1; with four or fewer it is hidden and its value is left as is.
        /// </summary>
        public override List<object> DataElements
        {
            get => _dataElements;
            set
            {
                if (TaskBordersList.Count != 0)
                {
                    foreach (var task in TaskBordersList)
                    {
                        Destroy(task.gameObject);
                    }

                    TaskBordersList.Clear();
                }

                _dataElements = value;
                    
                foreach (var task in _dataElements)
                {
                    var item = Instantiate(taskTypePrefab, transform);
                    TaskBordersList.Add(item.GetComponent<MeasurementBorderGUI>());
                    TaskBordersList[ TaskBordersList.Count - 1].SetData(task);
                }

                _slider.gameObject.SetActive(TaskBordersList.Count > 4);

                if ( _slider.gameObject.activeSelf)
                {
                    _slider.value = 1;
                }

            }
        }

        public void ShowNoSelectedWindow()
        {
            noSoundSelected.SetActive(true);
        }
        protected override void SetUp(int num = 0)
        {
            
        }

        public override void OnSliderMoves()
        {

        }

        public override int Position
        {
            get=> _position;
            set=> _position = value;
        }

        protected override void Bind(int pos)
        {
            
        }

    }
}
