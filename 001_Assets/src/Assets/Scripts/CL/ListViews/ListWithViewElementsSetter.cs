/*
 * Generic list view that hands its view elements and data to a serialized setter for layout.
 * UpdateView reassigns the current data through the DataElements property.
 */
using Assets.Scripts.CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL.ListViews
{
	public abstract class ListWithViewElementsSetter<D, M> : FlexibleSizeDataView<D, M> where D : class  where M : ViewElementGUI<D>
	{
		[SerializeField]
		protected ViewElementSetter viewElementsSetter;

		public override void SetUpView()
		{
			viewElementsSetter.SetUpView(ViewElements, dataElements);
		}

		public void UpdateView()
		{
			DataElements = dataElements;
		}
	}
}
