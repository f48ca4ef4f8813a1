/*
 * Generic list view whose SetUpView passes its row GUIs and data elements to
 * ViewElementSetter.SetUpView.
 */
using CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public abstract class ListView<D, M> : FlexibleSizeDataView<D, M> where M: ViewElementGUI<D> where D : class
    {
        [SerializeField] protected ViewElementSetter viewElementsSetter;

        public override void SetUpView()
        {
            viewElementsSetter.SetUpView<M, D>(ViewElements, dataElements);
        }
    }
}
