/*
 * Shows one content object by index and hides the rest, and an index outside the list hides all of
 * them. Example: with three items, index 1 gives hidden, shown, hidden.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CL.UI
{
    public class VerticalTabsController : MonoBehaviour
    {
        [SerializeField] private List<GameObject> orderedContent;

        public void OpenTab(int index)
        {
            for (int i = 0; i < orderedContent.Count; i++)
            {
                orderedContent[i].SetActive(i == index);
            }
        }
    }
}
