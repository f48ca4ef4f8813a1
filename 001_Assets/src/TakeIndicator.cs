/*
 * For each listed item, switches the on checkbox on and the off one off when the save holds a
 * thing with that id, or the reverse when it does not.
 */
using System.Collections.Generic;
using UnityEngine;

public class TakeIndicator : MonoBehaviour
{
    [SerializeField] private List<ItemWithIndication> items;
    [SerializeField] private string id;

    public string Id => id;

    public void UpdateIndication()
    {
        foreach (var item in items)
            if (SaveController.Instance.GetGameDataFromSave.GetThing(item.id) != null)
            {
                item.checkboxOn.Switch(true);
                item.checkboxOff.Switch(false);
            }
            else
            {
                item.checkboxOn.Switch(false);
                item.checkboxOff.Switch(true);
            }
    }

    /// <summary>
    /// Serializable so the entries can be set in the Inspector; id is the key looked up in the
    /// save.
    /// </summary>
    [System.Serializable]
    public struct ItemWithIndication
    {
        public string id;
        public Switchable checkboxOn;
        public Switchable checkboxOff;
    }
}
