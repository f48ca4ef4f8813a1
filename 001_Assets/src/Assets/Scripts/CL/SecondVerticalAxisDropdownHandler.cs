/*
 * Drives a dropdown that picks which graph renderer, if any, gets the second vertical axis. Option
 * 0 is always the localized "no" entry, and option i+1 maps to graphRenderersInDropdown[i]. Each
 * time the object is enabled, the list is rebuilt from the getter passed to Init and the previous
 * choice is restored by identity. Choices are reported through OnRendererSelected and
 * OnRendererDeselected.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL.GraphRendering;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class SecondVerticalAxisDropdownHandler : MonoBehaviour
    {
        private const string NO_LABEL = "code_label_answer_no";
        
        [SerializeField] private TMP_Dropdown dropdown;

        public event Action<GraphRendererBase> OnRendererSelected = _ =>
        {
        };

        public event Action OnRendererDeselected = () => { };

        private List<GraphRendererBase> graphRenderersInDropdown = new List<GraphRendererBase>();
        private Func<IEnumerable<GraphRendererBase>> renderersGetter = () => new List<GraphRendererBase>();
        /// <summary>
        /// Stays false until Init, so enabling before Init does not rebuild the options from the
        /// empty default getter.
        /// </summary>
        private bool isEnabled = false;

        private GraphRendererBase currentChosenRenderer = null;

        public void Init(Func<IEnumerable<GraphRendererBase>> renderersGetter)
        {
            this.renderersGetter = renderersGetter;
            isEnabled = true;
        }

        public void SetChosenRenderer(GraphRendererBase graphRenderer)
        {
            currentChosenRenderer = graphRenderer;
        }

        public void OnNewIndexInDropdownChosen(int index)
        {
            if (index == 0)
            {
                currentChosenRenderer = null;
                OnRendererDeselected();
                return;
            }

            // Shifted by one because option 0 is the "no" entry, so dropdown index 2 selects the
            // second renderer in the list.
            currentChosenRenderer = graphRenderersInDropdown[index - 1];
            OnRendererSelected(graphRenderersInDropdown[index - 1]);
        }

        public void OnRendererDetached(GraphRendererBase graphRendererBase)
        {
            // Option 0 means no renderer is on the axis, so there is nothing to deselect.
            if (dropdown.value == 0)
                return;

            // Only the renderer currently picked in the dropdown triggers deselection;
            // currentChosenRenderer and the dropdown value are left as they are.
            if (graphRendererBase == graphRenderersInDropdown[dropdown.value - 1])
                OnRendererDeselected();
        }

        private void OnEnable()
        {
            if (isEnabled)
            {
                RecollectList();
            }
        }

        private void RecollectList()
        {
            ResetListAndOptions();

            if (currentChosenRenderer != null)
            {
                int index = graphRenderersInDropdown.IndexOf(currentChosenRenderer);
                // If the previously chosen renderer is no longer returned by the getter, the
                // selection falls back to "no". For renderers [A, B] with B chosen, the value
                // becomes 2.
                if (index != -1)
                {
                    dropdown.value = index + 1;
                }
                else
                {
                    dropdown.value = 0;
                }
            }
            else
            {
                dropdown.value = 0;
            }
        }

        private void ResetListAndOptions()
        {
            graphRenderersInDropdown.Clear();
            graphRenderersInDropdown = new List<GraphRendererBase>(renderersGetter());
            
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
            options.Add(new TMP_Dropdown.OptionData(LanguageControl.languagecontrol.GetbyIndex(NO_LABEL)));

            foreach (GraphRendererBase graphRenderer in graphRenderersInDropdown)
            {
                options.Add(new TMP_Dropdown.OptionData(graphRenderer.GetCaptionAndUnitsLabel()));
            }

            dropdown.options = options;
        }
    }
}
