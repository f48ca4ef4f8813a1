/*
 * Renders one row of the sensor list. SetData fills in the sensor name and shows or hides the row.
 * A click asks the parameter setter to load that sensor's parameters, then paints the row as
 * selected.
 */
using Assets.Scripts.CL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class SensorListEntryGUI : ClickableDataHolderGUI<SensorListEntryData>
    {
        [SerializeField] private TMP_Text sensorName;
        [SerializeField] private Image image;
        
        /// <summary>
        /// Fill colour for the row image while selected; it is paired with white name text in
        /// SelectGUI.
        /// </summary>
        private readonly Color32 selectImageColor = new Color32(236, 28, 35, 255);
        
        public override void OnClick()
        {
            // Parameters are loaded before highlighting. The setter pairs this sensor ID with the
            // block ID the window was opened for.
            SensorParameterSetter.Instance.InitParameterList(data.SensorID);
            SelectGUI();
        }
        
        public void OnDeselect()
        {
            image.color = Color.white;
            sensorName.color = Color.black;
        }

        public override void SetData(SensorListEntryData newData)
        {
            base.SetData(newData);
            
            // A null entry hides the row. A non-null entry also resets the selection colours, so a
            // reused row loses an earlier highlight.
            if (newData != null)
            {
                InitEntryGUI();
                ShowModel(true);
            }
            else
            {
                ShowModel(false);
            }
        }
        
        private void InitEntryGUI()
        {
            sensorName.text = data.SensorName;
            OnDeselect();
        }
        
        private void SelectGUI()
        {
            image.color = selectImageColor;
            sensorName.color = Color.white;
        }
    }
}
