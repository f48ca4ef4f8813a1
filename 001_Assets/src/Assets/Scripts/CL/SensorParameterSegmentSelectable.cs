/*
 * Shows a parameter that takes one of a fixed set of values as a dropdown. Init copies the values
 * and their descriptions, lists the descriptions, selects the current value, then shows the
 * current value and a label. For "Freq", descriptions are shown divided by 1000.
 * TryCreateParameter compares the chosen entry with the stored value and returns it only when it
 * differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvoTro;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class SensorParameterSegmentSelectable : SensorParameterSegment
    {
        [SerializeField] private TMP_Dropdown valuesDropdown;
        
        private List<string> values = new List<string>();
        private List<string> valueLabels = new List<string>();
        private SDKParams.SelectableParameter parameter;
        
        private const string MILLISECONDS_LABEL = "newcl_label_1662";
        
        public void Init(SDKParams.SelectableParameter parameter, SDKSensor sensor, bool isPhysicalChannel, string channelLabel)
        {
            id = parameter.Id;
            this.sensor = sensor;
            this.parameter = parameter;
            this.isPhysicalChannel = isPhysicalChannel;
            this.channelLabel = channelLabel;
            SetValueLists();
            ShowList();
            TryPrepareAndShowCurrentValue();
            ShowLabel();
        }
        
        private void SetValueLists()
        {
            // Values and descriptions are matched by index, so dropdown position i stands for
            // values[i].
            values = new List<string>(parameter.Values);
            valueLabels = new List<string>(parameter.ValueDescriptions);
        }
        
        private void ShowList()
        {
            valuesDropdown.ClearOptions();
            valuesDropdown.AddOptions(TryPrepareValueLabels(valueLabels));
            // IndexOf gives -1 when the current value is not among the choices.
            int index = values.IndexOf(parameter.Value);
            valuesDropdown.value = index;
        }

        private void TryPrepareAndShowCurrentValue()
        {
            string valueToShow;
            
            if (id == "Freq")
            {
                int index = values.IndexOf(parameter.Value);
                // The description of the current value is divided by 1000, so "2000" shows as "2".
                // Parsing and formatting use the current culture.
                valueToShow = (double.Parse(valueLabels[index]) / 1000d).ToString();
            }
            else
            {
                valueToShow = parameter.Value;
            }
            
            ShowCurrentValue(valueToShow);
        }

        private void ShowCurrentValue(string value)
        {
            currentValueText.text = value;
        }

        private List<string> TryPrepareValueLabels(List<string> valueLabels)
        {
            if (id != "Freq")
            {
                return valueLabels;
            }
            
            // Applies the same division to every entry. The dropdown lists the divided numbers,
            // while values keeps the raw strings.
            return valueLabels.Select(valueLabel => (double.Parse(valueLabel) / 1000d).ToString()).ToList();
        }

        private void ShowLabel()
        {
            if (isPhysicalChannel)
            {
                // Channel rows show the ID, then the translated channel word and the channel label
                // in brackets, for example "X (<channel word> 2)".
                label.text = id+" ("+LanguageControl.languagecontrol.GetbyIndex(CHANNEL_LABEL)+" "+channelLabel+")";
                return;
            }
            
            if (id == "Freq")
            {
                label.text = LanguageControl.languagecontrol.GetbyIndex("newcl_label_1354")+LanguageControl.languagecontrol.GetbyIndex(MILLISECONDS_LABEL);
            }
            else
            {
                label.text = id;
            }
        }

        public override (bool, SDKParams.InfoParameter) TryCreateParameter()
        {
            int index = valuesDropdown.value;

            // Nothing is sent when the chosen entry equals the sensor's stored value.
            if (values[index] == parameter.Value)
            {
                return (false, default);
            }
            
            // The raw value at the chosen index is sent, not the divided label.
            var newParameter = new SDKParams.WritableParameter(id, values[index]);
            return (true, newParameter);
        }
    }
}
