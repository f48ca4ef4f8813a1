/*
 * Moves the rect's minimum x anchor to pressedAnchor when active and to defaultAnchor otherwise,
 * leaving the y anchor unchanged.
 */
using Assets.Scripts.CL;
using UnityEngine;

namespace CL.UI.ButtonGUIUpdaters
{
    public class XMinAnchorUpdater : AnchorUpdater
    {
        public override void UpdateButtonState(bool isActive)
        {
            var anchorValueInX = isActive ? pressedAnchor : defaultAnchor;
            rect.anchorMin = new Vector2(anchorValueInX, rect.anchorMin.y);
        }
    }
}
