/*
 * Base for components that gather one axis input while messageInfo is shown. Init stores a
 * callback, and OnEndedGathering hides the message and then invokes that callback.
 */
using System;
using UnityEngine;

namespace CL.Blocks.CustomTable.FromTableToGraph
{
    public abstract class AxisInfoGatherer<T> : MonoBehaviour
        where T : class
    {
        [SerializeField] protected GameObject messageInfo;
        private Action onEndedGathering;

        #region For outer class

        public abstract void ResetGatherer();

        #endregion

        #region For inner and child classes

        public void Init(Action onEndedGathering)
        {
            this.onEndedGathering = onEndedGathering;
        }

        public void StartGathering()
        {
            messageInfo.SetActive(true);
        }

        public virtual void OnEndedGathering()
        {
            messageInfo.SetActive(false);
            // Init must have run first; otherwise onEndedGathering is null and this call throws.
            onEndedGathering();
        }

        #endregion

        #region Get interface

        public abstract T GetGatheredInfo();

        #endregion
    }
}
