/*
 * Base for list views that hand their element objects and data items to a ViewElementSetter, which
 * sets up the element GUIs from that data.
 */
using Assets.Scripts.CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL.ListViews
{
    public abstract class ListView<D,M> : FlexibleSizeDataView<D, M>
    where D:class 
    where M:ViewElementGUI<D>
    {
        [SerializeField] protected ViewElementSetter viewElementsSetter;

        public override void SetUpView()
        {
            viewElementsSetter.SetUpView<M, D>(ViewElements, dataElements);
        }
    }
}
