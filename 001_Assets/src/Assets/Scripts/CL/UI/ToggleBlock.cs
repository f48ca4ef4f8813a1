/*
 * A text block that reports its type as toggle, uses a minimum X size of 8 and sets up no
 * pupil-mode watermarks.
 */
using CL.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Assets.Scripts.CL.UI
{
    public class ToggleBlock : TextBlock
    {
        public override string GetBlockType()
        {
            return "toggle";
        }

        protected override int MinSizeX => 8;

        
        public override void ConfigurePupilModeWatermarks()
        {
        }
    }
}
