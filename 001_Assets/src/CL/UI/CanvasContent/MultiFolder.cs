/*
 * Expandable folder in the content list. SetData puts a localized header label with its block on
 * the header and hands the group's blocks to the inner view. Clicking toggles the blocks holder
 * and rotates the opener image. A static reference shared by all folders ensures that opening one
 * first closes the folder opened before it. A folder that is disabled clears that reference.
 */
using System.Collections.Generic;
using Assets.Scripts.CL;
using CL.UI.Extensions;
using UnityEngine;

namespace CL.UI.CanvasContent
{
    public class MultiFolder : MonoBehaviour
    {
        [SerializeField] private MultiFolderView view;
        [SerializeField] private GameObject blocksHolder;
        [SerializeField] private HeaderOfFolder header;
        [SerializeField] private RectTransform folderOpenerImg;
        [SerializeField] private ButtonWithExtendedGUIUpdate folderOpenerButton;

        /// <summary>
        /// Shared by every MultiFolder. It holds the folder clicked last, or null after that folder
        /// is disabled.
        /// </summary>
        private static MultiFolder currentOpenedFolder;

        private const string LABEL_PAGE = "interface_label_1248";

        private void Awake()
        {
            view.Init();
        }

        public void SetData(Block headerBlock, List<Block> blocks)
        {
            header.Init(LanguageControl.languagecontrol.GetbyIndex(LABEL_PAGE), headerBlock);
            view.DataElements = blocks;
        }

        public void OnClick()
        {
            // The target state is read before the previous folder is closed. Clicking an already
            // open folder therefore closes it, since closing itself first does not change the
            // computed false.
            var desiredState = !blocksHolder.gameObject.activeInHierarchy;
            UpdateCurrentOpenedFolder();
            SetStateToFolderWindow(desiredState);
        }

        private void UpdateCurrentOpenedFolder()
        {
            if (currentOpenedFolder != null)
            {
                currentOpenedFolder.SetStateToFolderWindow(false);
            }

            currentOpenedFolder = this;
        }

        public void SetStateToFolderWindow(bool state)
        {
            folderOpenerButton.SetStateToButton(state);

            var transformingFolderRotation = folderOpenerImg.rotation;
            // The opener image's Z rotation is 180 while open and 0 while closed.
            folderOpenerImg.rotation = state ?
                                        Quaternion.Euler(transformingFolderRotation.x, transformingFolderRotation.y, 180) 
                                        : Quaternion.Euler(transformingFolderRotation.x, transformingFolderRotation.y, 0);
            
            blocksHolder.gameObject.SetActive(state);
        }

        private void OnDisable()
        {
            // Only the folder that is currently recorded clears the reference. Disabling some
            // other folder leaves it intact.
            if (currentOpenedFolder == this)
            {
                currentOpenedFolder = null;
            }
        }
    }
}
