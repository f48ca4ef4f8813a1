using UnityEngine;

public class InteractableGUI : MonoBehaviour {
	[SerializeField] private Interactable interactable;

	public void Touch()
	{
		interactable.Touch();
	}

	/// <summary>
	/// Returns whether any waiting quest was terminated by the find.
	/// </summary>
	public bool TryToFind()
	{
		return interactable.Find();
	}

	public void Find()
	{
		interactable.Find();
	}
}
