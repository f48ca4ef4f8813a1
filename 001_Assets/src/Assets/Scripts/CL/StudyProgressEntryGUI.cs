/*
 * Draws one saved-progress row showing its save time. Its load button restores that snapshot and
 * closes the windows, and its remove button deletes the snapshot from the repository and rebuilds
 * the list.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class StudyProgressEntryGUI : ClickableDataHolderGUI<StudyProgressEntryData>
    {
        [SerializeField] private TextMeshProUGUI label = null;
        [SerializeField] private Button loadButton = null;
        [SerializeField] private Button removeButton = null;

        /// <summary>
        /// The order matters: the awaiting study's load delegate runs first, then the snapshot is
        /// applied, and only then is the window hidden, because HideWindow clears the stored
        /// delegate.
        /// </summary>
        public override void OnClick()
        {
            StudyProgressListController.Instance.OpenAwaitingStudy();
            CanvasCL.Instance.LoadProgress(data.Progress);
            Assets.Scripts.CL.UI.EnterWindowTabsManager.Instance.CloseEnterWindow();
            StudyProgressListController.Instance.HideWindow();
        }

        private void DeleteProgress()
        {
            StudyProgressRepository.Instance.DeleteProgress(data.Progress);
            StudyProgressListController.Instance.RefreshList();
        }

        /// <summary>
        /// A null entry hides the row instead of filling it.
        /// </summary>
        public override void SetData(StudyProgressEntryData data)
        {
            base.SetData(data);
            if (data != null)
            {
                InitEntryGUI();
                ShowModel(true);
                return;
            }
            ShowModel(false);
        }

        /// <summary>
        /// Listeners are removed before new ones are added, so a reused row does not also fire the
        /// handlers from its earlier data.
        /// </summary>
        void InitEntryGUI()
        {
            label.text = data.DateTime.ToString();
            loadButton.onClick.RemoveAllListeners();
            removeButton.onClick.RemoveAllListeners();
            loadButton.onClick.AddListener(OnClick);
            removeButton.onClick.AddListener(DeleteProgress);
        }
    }
}
