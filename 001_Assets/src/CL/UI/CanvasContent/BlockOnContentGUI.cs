/*
 * List element that passes its BlockOnContentData to a MultiFolder. Each GUI refresh hands over
 * the header block and its group, and disabling the element closes that folder's window so it does
 * not reappear open.
 */
using Assets.Scripts.CL.ListViews;
using UnityEngine;

namespace CL.UI.CanvasContent
{
    public class BlockOnContentGUI : ViewElementGUI<BlockOnContentData>
    {
        [SerializeField] private MultiFolder multiFolder;

        protected override void UpdateGUI()
        {
            ChooseMultiFolder(data);
        }

        protected override void UpdateGUIOnDisable()
        {
            base.UpdateGUIOnDisable();

            multiFolder.SetStateToFolderWindow(false);
        }

        private void ChooseMultiFolder(BlockOnContentData data)
        {
            multiFolder.SetData(data.Block, data.BlocksForSubfolder);
        }
    }
}
