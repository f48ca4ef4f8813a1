using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    /// <summary>
    ///     One element of a group list, that will be created on widget tab enter 
    /// </summary>
    public class SafetyUnitGUI : UnitOfGroupGUI<StudyBlockData>
    {
        /// <summary>
        /// Clicking loads the stored block data onto the canvas.
        /// </summary>
        public override void OnClick()
        {
            CanvasCL.Instance.AddBlockByData(data.blockData);
        }
    }
}
