using System;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class MeasurementUnit : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI text;

        private Action<int> onClickCloseAction = (a) => { };

        public void InitOnClickCloseAction(Action<int> onClickCloseAction)
        {
            this.onClickCloseAction = onClickCloseAction;
        }

        public void SetText(string text)
        {
            this.text.text = text;
        }

        public void OnClickClose()
        {
            // The index is taken before the tag is hidden, so GetIndex still finds it among active siblings.
            int index = GetIndex();
            gameObject.SetActive(false);
            onClickCloseAction(index);
        }

        /// <summary>
        /// Counts active siblings before this one, then subtracts one. This object is still
        /// active when called, so the loop stops when it reaches it.
        /// For example, two active siblings before it give 1.
        /// </summary>
        private int GetIndex()
        {
            int activeIndex = 0;
            foreach (Transform child in transform.parent)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    if (child == transform)
                    {
                        break;
                    }

                    activeIndex++;
                }
            }

            activeIndex--;

            return activeIndex;
        }
    }
}
