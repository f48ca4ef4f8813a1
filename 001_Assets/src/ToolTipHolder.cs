/*
 * Supplies tooltip text that depends on the state of an attached Button or Toggle. The texts come
 * from the current project's tag in TagRepository that contains toolTipName, split on commas, and
 * the state picks entry 1, 2 or 3. Start loads texts at once when not authorized, and again after
 * waiting on a CustomWaitForBoolean over ContentVersionController's IsUpdated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ToolTipHolder : ToolTipBase
{
    [SerializeField]
    private string toolTipName;
    [SerializeField]
    private Selectable selectableObj;
    protected List<string> toolTipTexts;

    private Button toolTipButton;
    private Toggle toolTipToggle;

    protected enum ToolTipHolderState
    {
        Highlighted,        /// - нижнее состояние(выбор),
        Disable,            /// - дисаибл,
        Selected,           /// - верхнее состояние
    }

    protected override string CurrentToolTipText
    {
        get
        {
            // Every state resolves only when the tag splits into at least four parts, since
            // Selected reads index 3 and index 0 is never read.
            if (toolTipTexts != null && toolTipTexts.Count >= 1)
            {
                return ToolTipTextByHolderState(CurrentHolderState);
            }
            else
            {
                return "";
            }
        }
    }

    protected ToolTipHolderState CurrentHolderState
    {
        get
        {
            // если селектбле объекта нет, то возвращаем нижнюю тултип строку
            if (selectableObj == null) { return ToolTipHolderState.Highlighted; }
            // определяем состояние для кнопки
            if (toolTipButton != null)
            {
                // A button counts as disabled when it is non-interactable or its own GameObject is
                // inactive.
                if (!toolTipButton.interactable || !toolTipButton.gameObject.activeSelf)
                {
                    return ToolTipHolderState.Disable;
                }
                else
                {
                    return ToolTipHolderState.Highlighted;
                }
            }
            // определяем состояние для тогла
            if (toolTipToggle != null)
            {
                // получаем interactable из объекта
                bool interactable = toolTipToggle.interactable;
                // For a toggle, non-interactable means Disable regardless of isOn; otherwise on
                // gives Selected and off gives Highlighted.
                if (toolTipToggle.isOn)
                {
                    // если он не интерактивен:
                    if (!interactable)
                    {
                        return ToolTipHolderState.Disable;
                    }
                    else
                    {
                        return ToolTipHolderState.Selected;
                    }
                }
                else
                {
                    if (!interactable)
                    {
                        return ToolTipHolderState.Disable;
                    }
                    else
                    {
                        return ToolTipHolderState.Highlighted;
                    }
                }
            }
            // если не кнопка и не тогл нижняя строка
            return ToolTipHolderState.Highlighted;
        }
    }

    protected virtual string ToolTipTextByHolderState(ToolTipHolderState state)
    {
        switch (state)
        {
            // For example, texts "a,b,c,d" show b for Highlighted, c for Disable and d for
            // Selected.
            case ToolTipHolderState.Highlighted:
                return toolTipTexts[1];
            case ToolTipHolderState.Selected:
                return toolTipTexts[3];
            case ToolTipHolderState.Disable:
                return toolTipTexts[2];
            default:
                return toolTipTexts[1];
        }
    }

    protected virtual IEnumerator Start()
    {
        if (!Authorization.AuthorizationController.Instance.IsAuthorized)
        {
            InitToolTipTexts();
            InitSelectableObjects();
        }
        yield return new CustomWaitForBoolean(() => !ContentVersionController.Instance.IsUpdated);
        InitToolTipTexts();
        InitSelectableObjects();
    }

    private void InitToolTipTexts()
    {
        if (string.IsNullOrEmpty(toolTipName))
        {
            return;
        }

        // Takes the first tag in the project's tag set whose text contains toolTipName as a
        // substring, so a shorter name can match a longer tag.
        int tooltipIndex = TagRepository.Instance.TagById(TagRepository.Instance.TagByProject()).tags.FindIndex(_tag =>
        {
            return _tag.Contains(toolTipName);
        });

        if (tooltipIndex < 0)
        {
            Debug.LogError("Tooltip not found: " + toolTipName);
            return;
        }


        // The split does not trim, so spaces after commas stay in the texts.
        toolTipTexts = new List<string>(TagRepository.Instance.TagById(TagRepository.Instance.TagByProject()).tags[tooltipIndex].Split(','));
    }

    private void InitSelectableObjects()
    {
        // Each cast yields null when the Selectable is of the other type, so at most one of the
        // two is set.
        toolTipButton = selectableObj as Button;
        toolTipToggle = selectableObj as Toggle;
    }
}
