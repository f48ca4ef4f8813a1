using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    /// <summary>
    /// Image list entry; the sprite loads asynchronously after Init.
    /// </summary>
    public class FileListEntryImageGUI : FileListEntryTypedGUI
    {
        public override FileListEntryType CorrespondingType => FileListEntryType.Image;

        [SerializeField]
        private Image image;

        /// <summary>
        /// Passes the sprite on as it is now, which may still be the placeholder if loading has not
        /// finished.
        /// </summary>
        public override void OnFileChosen()
        {
            FileLibrary.Instance.OnImageChosen(data.fileID, image.sprite);
        }

        public override void Init(Assets.Scripts.CL.FileListEntryData data)
        {
            base.Init(data);
            SetImage(data.fileID);
        }
        /// <summary>
        /// async void, so exceptions are not seen by the caller; a reused entry ignores a sprite
        /// that arrives for an earlier id.
        /// </summary>
        private async void SetImage(string id)
        {
            var picture = await global::PictureRepository.Instance.TryGetCustomImageAndPutToCache(id, image);
            if (data.fileID != id)
                return;
            image.sprite = picture.sprite;
        }

        public void ZoomInImage()
        {
            FileLibrary.Instance.ZoomImageIn(image.sprite, false);
        }

    }
}
