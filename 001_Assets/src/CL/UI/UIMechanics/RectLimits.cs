/*
 * Holds a list of corner points, as filled by PopupWindow from a rect's GetWorldCorners.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CL.UI.UIMechanics
{
    public class RectLimits
    {
        public List<Vector3> limits { get; private set; }

        public RectLimits(List<Vector3> limits)
        {
            this.limits = limits;
        }
    }
}
