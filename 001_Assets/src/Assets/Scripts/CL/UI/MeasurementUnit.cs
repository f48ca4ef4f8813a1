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
            // The tag is hidden before the callback runs, which affects how GetIndex counts below.
            gameObject.SetActive(false);
            onClickCloseAction(GetIndex());
        }

        /// <summary>
        /// Counts active siblings before this one, then subtracts one. Since this object is already
        /// inactive, the equality check never matches and the whole loop counts all active
        /// siblings. For example, two active siblings give 1.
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
