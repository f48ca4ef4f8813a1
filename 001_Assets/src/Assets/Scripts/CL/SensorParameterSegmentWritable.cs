/*
 * Shows a numeric parameter the user can type a new value for, along with its bounds and current
 * value. Init reads the bounds: for "Freq" they come from the sensor's frequency limits, otherwise
 * from the parameter's own min and max strings. It then fills the label, bounds and current value.
 * "StartLevel" is read and written as a float, every other parameter as an int. TryCreateParameter
 * parses the typed text, clamps it, clears the field and returns a parameter only if the result
 * differs from the current value.
 */
using System.Globalization;
using GarvoTro;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class SensorParameterSegmentWritable : SensorParameterSegment
    {
        [SerializeField] private TMP_Text minValueText;
        [SerializeField] private TMP_Text maxValueText;
        [SerializeField] private TMP_InputField newValueInputField;
        
        private int minValue;
        private int maxValue;
        private SDKParams.WritableParameter parameter;
        
        private const string INVALID_PARAMETER_VALUE_LABEL = "newcl_label_1571";

        public void Init(SDKParams.WritableParameter parameter, GarvoTro.SDKSensor sensor, bool isPhysicalChannel, string channelLabel)
        {
            id = parameter.Id;
            this.sensor = sensor;
            this.parameter = parameter;
            this.isPhysicalChannel = isPhysicalChannel;
            this.channelLabel = channelLabel;
            GetBounds();
            ShowValues();
        }

        private void GetBounds()
        {
            if (id == "Freq")
            {
                minValue = sensor.SdkParams.GetMinFrequency();
                maxValue = sensor.SdkParams.GetMaxFrequency();
            }
            else
            {
                // A missing bound is logged and set to 0. A bound that is not an integer is
                // logged, and TryParse leaves it at 0.
                if (parameter.MinValue.Item1)
                {
                    if (!int.TryParse(parameter.MinValue.Item2, out minValue)) Debug.Log(parameter.MinValue.Item2+" is not an integer");
                }
                else
                {
                    Debug.LogError("Can't get minimum value of parameter "+parameter.Id);
                    minValue = 0;
                }
                
                if (parameter.MaxValue.Item1)
                {
                    if (!int.TryParse(parameter.MaxValue.Item2, out maxValue)) Debug.Log(parameter.MaxValue.Item2+" is not an integer");
                }
                else
                {
                    Debug.LogError("Can't get maximum value of parameter "+parameter.Id);
                    maxValue = 0;
                }
            }
        }

        private void ShowValues()
        {
            if (id == "Freq")
            {
                label.text = LanguageControl.languagecontrol.GetbyIndex("newcl_label_1354");
            }
            else if (isPhysicalChannel)
            {
                label.text = id+" ("+LanguageControl.languagecontrol.GetbyIndex(CHANNEL_LABEL)+" "+channelLabel+")";
            }
            else
            {
                label.text = id;
            }
            minValueText.text = minValue.ToString();
            maxValueText.text = maxValue.ToString();

            if (id == "StartLevel")
            {
                // A failed read is logged, but the text is still set from whatever value the call
                // returned.
                if (!sensor.SdkParams.TryGetParameterValueFloat(id, out float value))
                {
                    Debug.LogError("Failed to get value of parameter "+id);
                }
                currentValueText.text = value.ToString();
            }
            else
            {
                if (!sensor.SdkParams.TryGetParameterValueInt(id, out int value))
                {
                    Debug.LogError("Failed to get value of parameter "+id);
                }
                currentValueText.text = value.ToString();
            }
        }

        public override (bool, GarvoTro.SDKParams.InfoParameter) TryCreateParameter()
        {
            // An empty field means this row has no change.
            if (string.IsNullOrEmpty(newValueInputField.text))
            {
                return (false, default);
            }

            if (id == "StartLevel")
            {
                return TryCreateFloatParameter();
            }
            
            return TryCreateIntParameter();
        }

        private (bool, SDKParams.InfoParameter) TryCreateIntParameter()
        {
            if (!int.TryParse(newValueInputField.text, out int newValue))
            {
                Debug.LogError("Failed to parse parameter "+newValueInputField.text);
                LoadingProgress.instance.RedProgramMessageShow(INVALID_PARAMETER_VALUE_LABEL, null, 1.5f, true);
                return (false, default);
            }

            // Clamps the typed value to the bounds: with bounds 10 and 100, an input of 250
            // becomes 100 and 5 becomes 10.
            int value = Mathf.Clamp(newValue, minValue, maxValue);
            // The field is cleared even when the value then matches the current one.
            newValueInputField.text = string.Empty;

            // Compares against the displayed text, so typing 40 while 40 is shown sends nothing.
            if (value.ToString() == currentValueText.text)
            {
                return (false, default);
            }
            
            var changedParameter = new SDKParams.WritableParameter(id, value.ToString());
            return (true, changedParameter);
        }
        
        private (bool, SDKParams.InfoParameter) TryCreateFloatParameter()
        {
            if (!float.TryParse(newValueInputField.text, out float newValue))
            {
                Debug.LogError("Failed to parse parameter "+newValueInputField.text);
                LoadingProgress.instance.RedProgramMessageShow(INVALID_PARAMETER_VALUE_LABEL, null, 1.5f, true);
                return (false, default);
            }

            // Float input is clamped to the same integer bounds.
            float value = Mathf.Clamp(newValue, minValue, maxValue);
            
            newValueInputField.text = string.Empty;
            // Reads the current value from the parameter's string. If it does not parse, TryParse
            // leaves 0.
            float.TryParse(parameter.Value, out float currentValue);

            // Any value within 1e-5 of the current one counts as unchanged.
            if (Mathf.Abs(value - currentValue) <1e-5f)
            {
                return (false, default);
            }
            
            // Invariant culture puts a dot as the decimal separator in the sent string, whatever
            // the user's locale.
            var changedParameter = new SDKParams.WritableParameter(id, value.ToString(CultureInfo.InvariantCulture));
            return (true, changedParameter);
        }
    }
}
