/*
 * Base for filter buttons that store the chosen item as an (exist, data) pair. Awake seeds the
 * pair from GetEmptyData. Choosing stores the item, enables the reset button and shows the item's
 * label; resetting restores the empty pair, disables reset and shows the default name.
 */
using System;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI.Filters
{
    public abstract class Filter<T, D> : ButtonWithType<T> where T : Enum
        where D : TabGroupData
    {
        [SerializeField] protected TextMeshProUGUI text;
        [SerializeField] protected Button resetButton;
        protected (bool exist, D data) chosenData;

        protected abstract string GetDefaultName();
        protected abstract (bool exist, D data) GetEmptyData();

        public bool Exist => chosenData.exist;
        /// <summary>
        /// Reads the stored data even when nothing is chosen, so in that case the Id comes from
        /// what GetEmptyData returned.
        /// </summary>
        public string Id => chosenData.data.Id;

        protected override void Awake()
        {
            base.Awake();
            chosenData = GetEmptyData();
        }

        public void ChooseDataAndSetNewName(D data)
        {
            SetChosenData(data);
            SetNewName(data.Label);
        }

        protected virtual void SetChosenData(D data)
        {
            chosenData = (true, data);
            resetButton.interactable = true;
        }

        public bool TryGetChosenData(out D data)
        {
            // The out value is filled in either case; only the return value tells whether an item
            // was chosen.
            data = chosenData.data;
            return chosenData.exist;
        }

        public virtual void ResetChosenData()
        {
            chosenData = GetEmptyData();
            resetButton.interactable = false;
            SetNewName(GetDefaultName());
        }

        protected virtual void SetNewName(string newName)
        {
            text.SetText(newName);
        }
    }
}
