/*
 * Clicks go to the parent TaskChooseGUI's PublicationTask instead of flipping the toggle.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Naurasha
{
	public class TaskPublishedToggle : Toggle
	{
		public override void OnPointerClick(PointerEventData eventData)
		{
			GetComponentInParent<TaskChooseGUI>().PublicationTask();
		}
	} 
}
