/*
 * Video row for the file library: it plays or chooses the video by id and shows a first-frame
 * preview. AdditionalAsyncInit clears the old preview, then either takes a cached sprite or waits
 * until no extraction holds the player. It then extracts a frame with the shared media player, and
 * the ProcessExtractFirstFrame flag marks the time the extraction is running.
 */
using Assets.Scripts.CL;
using UniRx.Async;
using Unity.VectorGraphics;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class FileListEntryVideoGUI : FileListEntryTypedGUI, IExtractFirstFrame, IFileWithAdditionalAsyncInit
    {
        [SerializeField]
        private SVGImage previewImage;

        public override FileListEntryType CorrespondingType => FileListEntryType.Video;

        public override void OnFileChosen()
        {
            FileLibrary.Instance.OnVideoChosen(data.fileID);
        }

        /// <summary>
        /// Clearing first keeps a reused row from showing the previous file's frame while the new
        /// one loads.
        /// </summary>
        public void AdditionalAsyncInit()
        {
            NullifyPreviewSprite();
            SetPreview();
        }

        public void PlayVideo()
        {
            FileLibrary.Instance.PlayVideo(data.fileID);
        }

        /// <summary>
        /// An async void method, so exceptions do not reach the caller. A cached preview is used
        /// straight away and skips the player entirely.
        /// </summary>
        private async void SetPreview()
        {
            var videoPath = global::PictureRepository.Instance.FullPathToCustomFile(data.fileID);

            var (inCache, cachedPreview) = PictureRepository.Instance.GetFromCache(data.fileID, previewImage);
            if (inCache)
            {
                SetSpriteToPreview(cachedPreview.sprite);
                return;
            }

            await WaitUnBlockedPlayer();
            // Set just before the extraction starts and cleared in its callback, so
            // WaitUnBlockedPlayer waits until that callback has run.
            ProcessExtractFirstFrame = true;
            // The id is captured here because a reused entry may hold another file by the time the
            // callback runs.
            var fileID = data.fileID;
            VideoPlayerUtility.CreateVideoPreview(FileLibrary.Instance.MediaPlayer, videoPath, (sprite, error) =>
            {
                ProcessExtractFirstFrame = false;
                // A frame taken for the file the entry held before is neither shown nor cached.
                if (data.fileID != fileID)
                    return;
                SetSpriteToPreview(sprite);
                PictureRepository.Instance.PutToCache(data.fileID, PictureRepository.PictureCacheObject.FromHddPicture(data.fileID, sprite, previewImage), previewImage);
            });
        }

        private void NullifyPreviewSprite()
        {
            ProcessExtractFirstFrame = false;
            previewImage.sprite = null;
        }

        private void SetSpriteToPreview(Sprite sprite)
        {
            previewImage.sprite = sprite;
        }

        /// <summary>
        /// True from the start of a frame extraction until its callback runs, or until
        /// NullifyPreviewSprite resets it.
        /// </summary>
        public bool ProcessExtractFirstFrame { get; private set; }

        public async UniTask WaitUnBlockedPlayer()
        {
            await WaitExtractFirstFrameExecutor.WaitUnBlockedPlayer(() => ProcessExtractFirstFrame);
        }
    }
}
