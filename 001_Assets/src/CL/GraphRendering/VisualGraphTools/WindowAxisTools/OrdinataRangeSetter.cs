using Assets.Scripts.CL;
using Assets.Scripts.CL.GraphRendering;
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CL.GraphRendering.VisualGraphTools.WindowAxisTools
{
    /// <summary>
    /// Настраивает диапазоны вертикальных осей отрисовки
    /// </summary>
    public class OrdinataRangeSetter : MonoBehaviour
    {
        [SerializeField] private TMP_InputField minValueField;

        [SerializeField] private TMP_InputField maxValueField;

        /// <summary>
        /// Переключает отображаемый диапазон между первой и второй осью
        /// </summary>
        [SerializeField] private Toggle toggleForSecondAxis;

        [SerializeField] private Toggle dynamicRangeToggle;

        /// <summary>
        /// Рендерер, чей диапазон отображается 
        /// </summary>
        private (bool isChosen, GraphRendererBase renderer) chosenRenderer = (false, null);
        private float currentMin;
        private float currentMax;

        /// <summary>
        /// Рендерер, чей диапазон отображается, когда выбрана вторая ось
        /// </summary>
        private (bool isChosen, GraphRendererBase renderer) secondChosenRenderer = (false, null);
        private float currentMinForSecondAxis;
        private float currentMaxForSecondAxis;

        /// <summary>
        /// Renderer whose dynamic-range mode dynamicRangeToggle shows: the one chosen last, on
        /// either axis.
        /// </summary>
        private GraphRendererBase dynamicRangeRenderer;

        private GraphToolsController toolsController;

        private const string ENABLE_SECOND_AXIS_LABEL = "newcl_label_1481";

        /// <summary>
        /// Runs when the second-axis toggle changes. Turning it on with no second renderer chosen
        /// shows a message and switches the toggle back off, so the ranges shown are always those
        /// of a chosen renderer.
        /// </summary>
        public void OnToggleForSecondAxisSwitched(bool isOn)
        {
            if (isOn && !secondChosenRenderer.isChosen)
            {
                LoadingProgress.instance.RedProgramMessageShow(ENABLE_SECOND_AXIS_LABEL, null, 1f, true);
                // Setting isOn here fires this handler again with false, which calls DisplayRanges
                // for the first axis; the call below then repeats that.
                toggleForSecondAxis.isOn = false;
            }

            DisplayRanges();
        }

        /// <summary>
        /// Выключает вторую ось
        /// </summary>
        public void DisableToggleForSecondAxis()
        {
            toggleForSecondAxis.isOn = false;
        }

        public void SetToolsController(GraphToolsController toolsController)
        {
            this.toolsController = toolsController;
        }

        /// <summary>
        /// Выбирает рендерер для дальнейшей настройки
        /// </summary>
        /// <param name="renderer">Рендерер, чей диапазон будет настраиваться</param>
        /// <param name="isFirst">Первая или вторая ось</param>
        public void SetChosenRenderer(GraphRendererBase renderer, bool isFirst)
        {
            // Stored bounds come from the renderer's current range, so the fields start from what
            // is drawn rather than from earlier edits.
            var range = renderer.GetCurrentValueRangeOfRenderer();
            var min = range.x;
            var max = range.y;
            bool isDynamicRangeEnabled = renderer.DynamicValueRangeEnabled;
            dynamicRangeRenderer = renderer;
            if (isFirst)
            {
                chosenRenderer = (true, renderer);
                currentMin = min;
                currentMax = max;
                // Without-notify keeps OnDynamicToggleSwitched from firing and re-applying the
                // mode the renderer already has.
                dynamicRangeToggle.SetIsOnWithoutNotify(isDynamicRangeEnabled);
            }
            else
            {

                secondChosenRenderer = (true, renderer);
                currentMinForSecondAxis = min;
                currentMaxForSecondAxis = max;
                dynamicRangeToggle.SetIsOnWithoutNotify(isDynamicRangeEnabled);
            }
            DisplayRanges();
        }

        /// <summary>
        /// Only clears the choice; the stored min and max stay and are overwritten by the next
        /// SetChosenRenderer.
        /// </summary>
        public void UnsetChosenRenderer(bool isFirst)
        {
            if (isFirst)
            {
                chosenRenderer = (false, null);
            }
            else
            {
                secondChosenRenderer = (false, null);
            }
        }

        /// <summary>
        /// Обрабатывает ситуацию, когда выбранный рендерер был удалён
        /// </summary>
        public void OnRendererDestroyed(GraphRendererBase renderer)
        {
            // The renderer is matched by reference, and both slots are checked because one
            // renderer may fill both axes.
            if (chosenRenderer.isChosen && chosenRenderer.renderer == renderer)
            {
                UnsetChosenRenderer(true);
            }

            if (secondChosenRenderer.isChosen && secondChosenRenderer.renderer == renderer)
            {
                UnsetChosenRenderer(false);
                toggleForSecondAxis.isOn = false;
            }
        }

        private void OnEnable()
        {
            minValueField.onEndEdit.AddListener(OnMinValueUpdated);
            maxValueField.onEndEdit.AddListener(OnMaxValueUpdated);
        }

        /// <summary>
        /// Reads the range back from the renderer, not from the stored fields. With the toggle off
        /// and no first renderer chosen, the fields are left as they are.
        /// </summary>
        private void DisplayRanges()
        {
            Vector2 range;

            if (!toggleForSecondAxis.isOn)
            {
                if (!chosenRenderer.isChosen)
                    return;
                range = chosenRenderer.renderer.GetCurrentValueRangeOfRenderer();
            }
            else
            {
                if (!secondChosenRenderer.isChosen)
                {
                    // Reached only if the toggle is on with no second renderer, which
                    // OnToggleForSecondAxisSwitched normally prevents.
                    throw (new Exception("Second axis is not shown"));
                }
                range = secondChosenRenderer.renderer.GetCurrentValueRangeOfRenderer();
            }

            // Without-notify keeps onEndEdit quiet, so showing a range does not count as a user
            // edit.
            minValueField.SetTextWithoutNotify(range.x.ToString());
            maxValueField.SetTextWithoutNotify(range.y.ToString());
        }

        private void OnDisable()
        {
            minValueField.onEndEdit.RemoveListener(OnMinValueUpdated);
            maxValueField.onEndEdit.RemoveListener(OnMaxValueUpdated);
        }

        private void OnMinValueUpdated(string minValue)
        {
            // The comma is turned into a point before float.TryParse with the invariant culture,
            // so "2.5" and "2,5" both parse in any culture. Text
            // that does not parse is dropped without any message.
            minValue = minValue.Replace(',', '.');
            if (float.TryParse(minValue, NumberStyles.Float, CultureInfo.InvariantCulture, out float min))
            {
                if (!toggleForSecondAxis.isOn)
                {
                    // Min must stay strictly below max. A min equal to or above max is dropped,
                    // but the renderer and tools are still updated with the old bounds. Example:
                    // with max 10, typing 10 keeps the old min.
                    if (min < currentMax)
                    {
                        currentMin = min;
                    }
                }
                else
                {
                    if (min < currentMaxForSecondAxis)
                    {
                        currentMinForSecondAxis = min;
                    }
                }
                UpdateRendererAndTools();
            }
        }

        private void OnMaxValueUpdated(string maxValue)
        {
            maxValue = maxValue.Replace(',', '.');
            if (float.TryParse(maxValue, NumberStyles.Float, CultureInfo.InvariantCulture, out float max))
            {
                if (!toggleForSecondAxis.isOn)
                {
                    // Same rule as for min: max must be strictly above min, otherwise the old max
                    // stays.
                    if (max > currentMin)
                    {
                        currentMax = max;
                    }
                }
                else
                {
                    if (max > currentMinForSecondAxis)
                    {
                        currentMaxForSecondAxis = max;
                    }
                }
                UpdateRendererAndTools();
            }
        }

        /// <summary>
        /// Pushes only the axis selected by the toggle, and only if a renderer is chosen there; the
        /// tools are refreshed either way.
        /// </summary>
        private void UpdateRendererAndTools()
        {
            if (!toggleForSecondAxis.isOn)
            {
                if (chosenRenderer.isChosen)
                    chosenRenderer.renderer.UpdateValueRange((currentMin, currentMax));
            }
            else
            {
                if (secondChosenRenderer.isChosen)
                    secondChosenRenderer.renderer.UpdateValueRange((currentMinForSecondAxis, currentMaxForSecondAxis));
            }

            toolsController.UpdateTools();
        }

        /// <summary>
        /// Acts on the renderer whose mode the toggle shows, the one chosen last on either axis.
        /// </summary>
        public void OnDynamicToggleSwitched(bool isOn)
        {
            if (isOn)
            {
                dynamicRangeRenderer.EnableDynamicValueRange();
            }
            else
            {
                dynamicRangeRenderer.DisableDynamicValueRange();
            }
        }

        /// <summary>
        /// Called when a renderer changes its own range. Every axis holding this renderer gets its
        /// stored bounds updated; only the axis now shown gets its field text updated.
        /// </summary>
        public void OnRangeDynamicallyUpdated(GraphRendererBase renderer)
        {
            var range = renderer.GetCurrentValueRangeOfRenderer();
            var min = range.x;
            var max = range.y;

            if (!toggleForSecondAxis.isOn)
            {
                if (chosenRenderer.isChosen && chosenRenderer.renderer == renderer)
                {
                    currentMin = min;
                    currentMax = max;
                    minValueField.SetTextWithoutNotify(currentMin.ToString());
                    maxValueField.SetTextWithoutNotify(currentMax.ToString());
                }
                if (secondChosenRenderer.isChosen && secondChosenRenderer.renderer == renderer)
                {
                    currentMinForSecondAxis = min;
                    currentMaxForSecondAxis = max;
                }
            }
            else
            {
                if (secondChosenRenderer.isChosen && secondChosenRenderer.renderer == renderer)
                {
                    currentMinForSecondAxis = min;
                    currentMaxForSecondAxis = max;
                    minValueField.SetTextWithoutNotify(currentMinForSecondAxis.ToString());
                    maxValueField.SetTextWithoutNotify(currentMaxForSecondAxis.ToString());
                }
                if (chosenRenderer.isChosen && chosenRenderer.renderer == renderer)
                {
                    currentMin = min;
                    currentMax = max;
                }
            }
        }
    }
}
