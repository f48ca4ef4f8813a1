/*
 * Clicks go to the parent TaskTypeGUI's Warning, which decides whether the toggle flips.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Naurasha
{
    public class TypeToggle : Toggle
	{
		public override void OnPointerClick(PointerEventData eventData)
		{
			GetComponentInParent<TaskTypeGUI>().Warning();
		}
	} 
}
