/*
 * Shows and hides a popup by toggling its content object. It also reports the world corners of
 * every rect belonging to the popup: the serialized ones plus any supplied by a replaceable
 * callback. UpdateStateOfWindow goes through the virtual TurnOnWindow and TurnOffWindow, so
 * subclass behaviour also applies when toggling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace CL.UI.UIMechanics
{
    public class PopupWindow : MonoBehaviour
    {
        [SerializeField] protected GameObject content;
        [SerializeField] protected List<RectTransform> rectsOfWindowParticipants;
        
        private List<RectLimits> popupWindowRectLimits = new List<RectLimits>(); 
        /// <summary>
        /// Defaults to an empty list, so participant queries work before
        /// InitGetExtraWindowParticipantsRectsFunc is called;
        /// ResetGetExtraWindowParticipantsRectsFunc restores this default.
        /// </summary>
        private Func<List<RectTransform>> getExtraWindowParticipantsRects = () => new List<RectTransform>();

        public void InitGetExtraWindowParticipantsRectsFunc(Func<List<RectTransform>> getExtraWindowParticipantsRects)
        {
            this.getExtraWindowParticipantsRects = getExtraWindowParticipantsRects;
        }
        
        public void ResetGetExtraWindowParticipantsRectsFunc()
        {
            getExtraWindowParticipantsRects = () => new List<RectTransform>();
        }

        /// <summary>
        /// Returns the new state: true when the content was inactive and has just been opened.
        /// </summary>
        public bool UpdateStateOfWindow()
        {
            var isNowOpen = !content.activeSelf;
            if (!isNowOpen)
                TurnOffWindow();
            else
                TurnOnWindow();

            return isNowOpen;
        }

        public virtual void TurnOnWindow()
        {
            SetStateToWindow(true);
        }

        public virtual void TurnOffWindow()
        {
            SetStateToWindow(false);
        }

        protected void SetStateToWindow(bool state)
        {
            content.SetActive(state);
        }
        
        public List<RectLimits> GetWindowParticipantsRectLimits()
        {
            // Extra rects are fetched again on every call. Each RectLimits holds the four world
            // corners of one rect.
            var allParticipantRects = rectsOfWindowParticipants.Concat(getExtraWindowParticipantsRects()).ToList();
            var participantsRectLimits = new List<RectLimits>();
            foreach (var rectTransform in allParticipantRects)
            {
                Vector3[] corners = new Vector3[4];
                rectTransform.GetWorldCorners(corners);
                participantsRectLimits.Add(new RectLimits(corners.ToList()));
            }

            popupWindowRectLimits = participantsRectLimits;

            return popupWindowRectLimits;
        }
    }
}
