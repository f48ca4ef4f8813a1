/*
 * Fills view elements from a data list matched by index. Each element gets its data or null once
 * the data runs out. Only elements with non-null data are counted and passed to the subclass's
 * SetNewElementInView for placement, and GetAmountOfActiveRows returns that count.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.ListViews;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public abstract class ViewElementSetter : MonoBehaviour
    {

    protected abstract void SetNewElementInView<M, D>(M elementGUI)
            where M : DataHolderGUI<D>
            where D : class;
        private int amountOfElementsInView;

        /// <summary>
        /// Rows taken by the elements placed in the last SetUpView, one element a row here.
        /// </summary>
        public virtual int GetAmountOfActiveRows() => amountOfElementsInView;

        public virtual void SetUpView<M, D>(List<M> viewElements, List<D> dataElements)
                where M : DataHolderGUI<D>
                where D : class
        {
            amountOfElementsInView = 0;
            for (int i = 0; i < viewElements.Count; i++)
            {
                // Data beyond the number of view elements is ignored. For example, 5 views and 3
                // data items leave views 3 and 4 with null and a count of 3.
                D data = dataElements.Count > i ? dataElements[i] : default(D);
                viewElements[i].SetData(data);

                if (data != null)
                {
                    amountOfElementsInView++;
                    SetNewElementInView<M, D>(viewElements[i]);
                }
            }
        }
    }
}
