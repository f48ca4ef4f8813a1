/*
 * Holds at most one media file, an image, audio clip or video, and shows only the UI group that
 * matches its type. A file arrives from the library picker through the OnXChosenFromLibrary
 * methods, or from saved data through SetMyDataToBlock, which tries DLC resources first and then
 * local folders via SetFile. Every route records type, ID and path through SetCurrentFile.
 * SetCategoryStates then switches the visible group, for audio only after the clip has loaded. In
 * pupil mode the file is saved as progress with a trailing "pupil_editing" marker instead of in
 * block data, and switching mode clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Assets.Scripts.CL;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class MediaBlock : BlockWithShowInReportSwitching, IMediaReceiverBlock, ISwitchablePupilMode
    {
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private GameObject audioObjects;
        [SerializeField] private Button playAudioButton;
        [SerializeField] private Button pauseAudioButton;
        [SerializeField] private Button stopAudioButton;
        [SerializeField] private Image audioProgressFiller;
        [SerializeField] private GameObject imageObjects;
        [SerializeField] private Image image;
        [SerializeField] private GameObject videoObjects;
        [SerializeField] private IntegratedVideoPlayer videoPlayer;
        [SerializeField] private WatermarksSwitcher watermarksSwitcher;
        /// <summary>
        /// Handle of the running UpdateAudioProgress loop, kept so PauseAudio and StopAudio can
        /// stop it.
        /// </summary>
        private Coroutine audioProgressCoroutine;
        /// <summary>
        /// None means the block is empty, which decides the choose button label, ExpandMedia's
        /// message and what is saved.
        /// </summary>
        private FileType currentFileType = FileType.None;
        /// <summary>
        /// These callbacks start as no-ops, so they can be invoked before Init or InitActions
        /// assigns real handlers without a null check.
        /// </summary>
        private Action<bool> OnChooseMediaButtonTextUpdating = state => { };
        private Action<bool> OnPupilModeChanged = state => { };
        private Action OnMediaBlockChosen = () => { };
        /// <summary>
        /// Stays empty for files set from DLC resources, so GetFilePath and report data carry no
        /// path for them.
        /// </summary>
        private string currentFilePath = "";
        /// <summary>
        /// For library and DLC choices this is the given ID; for files set through SetFile it is
        /// only the file name, e.g. "photo.png".
        /// </summary>
        private string currentFileID = "";
        /// <summary>
        /// Canvas mode seen at the last SwitchUniqueObjectsByMode, compared there to tell a real
        /// mode switch from a reconfiguration.
        /// </summary>
        private CanvasMode configuredMode;


        /// <summary>
        /// Key of the red message shown when there is nothing to expand.
        /// </summary>
        private const string NO_MEDIA_TO_SHOW_LABEL = "newcl_label_1651";
        private const string EVENT_LOCATION = "MediaBlock";

        /// <summary>
        /// The block cannot be smaller than 6 on either axis.
        /// </summary>
        protected override int MinSizeX
        {
            get { return 6; }
        }

        protected override int MinSizeY
        {
            get { return 6; }
        }

        /// <summary>
        /// Wires the view's buttons; the expand listeners are cleared first, so calling Init again
        /// leaves a single handler.
        /// </summary>
        public void Init(Button chooseMediaButton, Button expandMediaButton,
            Action<bool> OnChooseMediaButtonTextUpdating)
        {
            this.OnChooseMediaButtonTextUpdating = OnChooseMediaButtonTextUpdating;
            expandMediaButton.onClick.RemoveAllListeners();
            expandMediaButton.onClick.AddListener(() => ExpandMedia());

            // The choose button is shown only when the EditXor check resolves true for the current
            // pupilEditing flag.
            bool showChooseButton = CanvasCL.Mode.ResolveBool(ModeCheckBool.EditXor, pupilEditing);
            chooseMediaButton.gameObject.SetActive(showChooseButton);
            // Sets the label at once from the current file type.
            SetChooseMediaButtonText();
        }

        public void InitActions(Action OnMediaBlockChosen, Action<bool> OnModeChanged)
        {
            this.OnMediaBlockChosen = OnMediaBlockChosen;
            OnPupilModeChanged = OnModeChanged;
        }

        public void InitPupilModeButtonEntityAction(Button blockModeSwitcherButton)
        {
            blockModeSwitcherButton.onClick.AddListener(SetPupilMode);
        }

        /// <summary>
        /// Activation only notifies the view, which resets its settings buttons.
        /// </summary>
        protected override void SwitchAllModesObjectsOnActivation(bool state)
        {
            OnMediaBlockChosen();
        }

        /// <summary>
        /// Clears the file before flipping the flag, so the new mode starts empty; the view, the
        /// watermark and the listener then receive the new flag.
        /// </summary>
        public void SetPupilMode()
        {
            // The logged value is the state being switched to, read before SetPupilEditing flips
            // it; leaving teacher mode logs "Change pupil mode to True".
            SendEvent(UserEventType.EventType.ChangePupilMode, EVENT_LOCATION,
                string.Format("Change pupil mode to {0}", !pupilEditing));
            UnchooseFile();
            SetPupilEditing(!pupilEditing);
            ChangeShowModeView(pupilEditing);
            watermarksSwitcher.SetPupilModeWatermark(pupilEditing);
            OnPupilModeChanged(pupilEditing);
        }

        /// <summary>
        /// One control for both actions: isPlaying is false when paused or stopped, and both cases
        /// go to PlayAudio.
        /// </summary>
        public void OnClickPlayOrPause()
        {
            if (!audioSource.isPlaying)
                PlayAudio();
            else
                PauseAudio();
        }

        /// <summary>
        /// Images zoom through the library, and video stops the inline player first so only the
        /// library copy plays; audio and an empty block get the no-media message.
        /// </summary>
        private void ExpandMedia()
        {
            switch (currentFileType)
            {
                case FileType.Image:
                    FileLibrary.Instance.ZoomImageIn(image.sprite, true);
                    break;
                case FileType.Video:
                    videoPlayer.StopVideo();
                    FileLibrary.Instance.PlayVideo(currentFileID);
                    break;
                case FileType.None:
                case FileType.Audio:
                    LoadingProgress.instance.RedProgramMessageShow(NO_MEDIA_TO_SHOW_LABEL, null, 2, true);
                    break;
                default:
                    // Reached only by a FileType value outside the four named ones.
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Swaps play for pause and starts the progress loop; each call stores a new coroutine
        /// handle.
        /// </summary>
        private void PlayAudio()
        {
            audioSource.Play();
            playAudioButton.gameObject.SetActive(false);
            pauseAudioButton.gameObject.SetActive(true);
            audioProgressCoroutine = StartCoroutine(UpdateAudioProgress());
        }

        private void PauseAudio()
        {
            audioSource.Pause();
            playAudioButton.gameObject.SetActive(true);
            pauseAudioButton.gameObject.SetActive(false);
            // Stopping the loop in the same frame keeps it from seeing isPlaying false on its next
            // step and calling StopAudio, which would rewind the paused clip and empty the bar.
            StopCoroutine(audioProgressCoroutine);
        }

        /// <summary>
        /// Unlike pause, this also empties the progress bar.
        /// </summary>
        public void StopAudio()
        {
            audioSource.Stop();
            playAudioButton.gameObject.SetActive(true);
            pauseAudioButton.gameObject.SetActive(false);
            StopCoroutine(audioProgressCoroutine);
            audioProgressFiller.fillAmount = 0;
        }

        /// <summary>
        /// Updates the bar once per frame as elapsed time over clip length; 30 s into a 120 s clip
        /// gives 0.25.
        /// </summary>
        private IEnumerator UpdateAudioProgress()
        {
            while (audioSource.isPlaying)
            {
                audioProgressFiller.fillAmount = audioSource.time / audioSource.clip.length;
                yield return null;
            }

            // Reached when playback ends by itself, which restores the play button and empties the
            // bar.
            StopAudio();
        }

        protected override void SwitchUniqueObjectsByMode()
        {
            // The pupil's file is cleared on a switch of mode, not when restored progress is configured.
            if (pupilEditing && configuredMode != CanvasCL.Mode)
                UnchooseFile();
            // Recorded after the check, so only the first call after a mode change clears the
            // file.
            configuredMode = CanvasCL.Mode;
        }

        /// <summary>
        /// Passes true when the block is empty, false once it holds a file.
        /// </summary>
        private void SetChooseMediaButtonText()
        {
            OnChooseMediaButtonTextUpdating(currentFileType == FileType.None);
        }

        /// <summary>
        /// Opens the file library with this block as receiver; an inline video is paused while the
        /// library is shown.
        /// </summary>
        public void OnChooseFilePressed()
        {
            SendEvent(UserEventType.EventType.ChooseFilePressed, EVENT_LOCATION, "Choose file pressed");
            FileLibrary.Instance.ShowFileLibraryByBlock(this);
            if (currentFileType == FileType.Video)
                videoPlayer.PauseVideo();
        }

        /// <summary>
        /// The image is accepted only when its ID resolves to a custom or temp path; otherwise an
        /// error is logged and the previous file stays. The given sprite is shown directly, so no
        /// file is read.
        /// </summary>
        public void OnImageChosenFromLibrary(string fileID, Sprite sprite)
        {
            if (PictureRepository.Instance.TryGetPathInCustomOrTempDirByName(fileID, out var filePath))
            {
                watermarksSwitcher.TurnOffWatermarks();
                SetCurrentFile(FileType.Image, fileID, filePath);
                SetChooseMediaButtonText();
                ShowImage(sprite);
            }
            else
            {
                Debug.LogError("Can't find image with id " + fileID);
            }
        }

        /// <summary>
        /// Play and stop stay hidden until OnAudioLoaded receives a clip, so nothing can be started
        /// while the new clip loads.
        /// </summary>
        public void OnAudioChosenFromLibrary(string fileID)
        {
            if (SoundResourceLoader.Instance.TryGetPathInCustomOrTempDirByName(fileID, out var filePath))
            {
                watermarksSwitcher.TurnOffWatermarks();
                SetCurrentFile(FileType.Audio, fileID, filePath);
                SetAudioButtonStates(false);
                SoundResourceLoader.Instance.GetAudioFromPath(filePath, audioSource, OnAudioLoaded);
                SetChooseMediaButtonText();
            }
            else
            {
                Debug.LogError("Can't find audio with id " + fileID);
            }
        }

        /// <summary>
        /// Video paths are looked up through PictureRepository, the same as images.
        /// </summary>
        public void OnVideoChosenFromLibrary(string fileID)
        {
            if (PictureRepository.Instance.TryGetPathInCustomOrTempDirByName(fileID, out var filePath))
            {
                watermarksSwitcher.TurnOffWatermarks();
                SetCurrentFile(FileType.Video, fileID, filePath);
                SetCategoryStates();
                SetChooseMediaButtonText();
                videoPlayer.SetVideo(filePath, fileID, new List<string>());
            }
            else
            {
                Debug.LogError("Can't find video with id " + fileID);
            }
        }

        /// <summary>
        /// Returns to the empty state, hides all three groups and restores the choose label.
        /// </summary>
        private void UnchooseFile()
        {
            SetCurrentFile(FileType.None, "", "");
            SetCategoryStates();
            SetChooseMediaButtonText();
        }

        /// <summary>
        /// The resource setters store no path and leave the choose button label as it is.
        /// </summary>
        private void SetImageFromResources(string fileID, Sprite sprite)
        {
            SetCurrentFile(FileType.Image, fileID, "");
            image.sprite = sprite;
            image.preserveAspect = true;
            SetCategoryStates();
        }

        private void SetAudioFromResources(string fileID, AudioClip audioClip)
        {
            SetCurrentFile(FileType.Audio, fileID, "");
            audioSource.clip = audioClip;
            SetCategoryStates();
        }

        private void SetVideoFromResources(string fileID, string path)
        {
            SetCurrentFile(FileType.Video, fileID, "");
            videoPlayer.SetVideo(path, fileID, new List<string>());
            SetCategoryStates();
        }

        /// <summary>
        /// Sets a file known only by its path and bytes. A false size check aborts before any state
        /// changes, and an unsupported extension empties the block.
        /// </summary>
        private void SetFile(string filePath, byte[] bytes, bool correctFileSize, bool isSilent)
        {
            if (!correctFileSize)
            {
                Debug.LogError("invalid file size");
                return;
            }

            watermarksSwitcher.TurnOffWatermarks();
            // The file name becomes the stored ID; "media/clip.mp4" gives "clip.mp4".
            string fileName = Path.GetFileName(filePath);
            switch (GetFileType(filePath))
            {
                case FileType.Image:
                    SetImage(fileName, filePath, bytes);
                    break;
                case FileType.Audio:
                    SetAudio(fileName, filePath);
                    break;
                case FileType.Video:
                    SetVideo(fileName, filePath);
                    break;
                case FileType.None:
                    UnchooseFile();
                    Debug.LogError("unsupported file format");
                    break;
            }
        }

        private void SetImage(string fileName, string filePath, byte[] bytes)
        {
            SetCurrentFile(FileType.Image, fileName, filePath);
            SetChooseMediaButtonText();
            LoadAndShowImage(filePath, bytes);
        }

        private void SetAudio(string fileName, string filePath)
        {
            SetCurrentFile(FileType.Audio, fileName, filePath);
            SetAudioButtonStates(false);
            SoundResourceLoader.Instance.GetAudioFromPath(filePath, audioSource, OnAudioLoaded);
            SetChooseMediaButtonText();
        }

        private void SetVideo(string fileName, string filePath)
        {
            SetCurrentFile(FileType.Video, fileName, filePath);
            SetCategoryStates();
            SetChooseMediaButtonText();
            videoPlayer.SetVideo(filePath, fileName, new List<string>());
        }

        /// <summary>
        /// The only place the three state fields are assigned, so type, ID and path always change
        /// together.
        /// </summary>
        private void SetCurrentFile(FileType type, string fileID, string path)
        {
            currentFileType = type;
            currentFileID = fileID;
            currentFilePath = path;
        }

        /// <summary>
        /// Exactly one group is shown for a file type, and none for None.
        /// </summary>
        private void SetCategoryStates()
        {
            imageObjects.SetActive(currentFileType == FileType.Image);
            videoObjects.SetActive(currentFileType == FileType.Video);
            audioObjects.SetActive(currentFileType == FileType.Audio);
        }

        /// <summary>
        /// The 2x2 size is only a placeholder, since LoadImage resizes the texture to the decoded
        /// image. The sprite then covers the whole texture with a centred pivot at 100 pixels per
        /// unit.
        /// </summary>
        private void LoadAndShowImage(string filePath, byte[] bytes)
        {
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(bytes);
            Sprite sprite = Sprite.Create(texture,
                new Rect(0.0f, 0.0f, texture.width, texture.height),
                new Vector2(0.5f, 0.5f), 100.0f);
            image.sprite = sprite;
            image.preserveAspect = true;
            SetCategoryStates();
        }

        private void ShowImage(Sprite sprite)
        {
            image.sprite = sprite;
            image.preserveAspect = true;
            SetCategoryStates();
        }

        /// <summary>
        /// On null, play and stop stay hidden and the groups are not switched, even though
        /// currentFileType already says Audio.
        /// </summary>
        private void OnAudioLoaded(AudioClip audioClip)
        {
            if (audioClip == null)
            {
                Debug.LogError("failed to load audio");
                return;
            }

            SetAudioButtonStates(true);
            audioSource.clip = audioClip;
            SetCategoryStates();
        }

        /// <summary>
        /// Toggles only play and stop; the pause button is left as it is.
        /// </summary>
        private void SetAudioButtonStates(bool state)
        {
            playAudioButton.gameObject.SetActive(state);
            stopAudioButton.gameObject.SetActive(state);
        }

        /// <summary>
        /// Type name written into block and report data; an empty block reports "media".
        /// </summary>
        public override string GetBlockType()
        {
            switch (currentFileType)
            {
                case FileType.Image:
                    return "image";
                case FileType.Video:
                    return "video";
                case FileType.Audio:
                    return "audio";
                default:
                    return "media";
            }
        }

        public string GetFilePath()
        {
            return currentFilePath;
        }

        /// <summary>
        /// Teacher mode saves just the file ID, or an empty list for an empty block. Pupil mode
        /// saves only the marker, because the pupil's file goes to progress data.
        /// </summary>
        protected override async Task<List<string>> GetMyDataAsync(bool needMeasurements)
        {
            List<string> data = new List<string>();
            if (!pupilEditing)
            {
                switch (currentFileType)
                {
                    case FileType.Image:
                    case FileType.Video:
                    case FileType.Audio:
                        data.Add(currentFileID);
                        break;
                }
            }
            else
            {
                data.Add("pupil_editing");
            }

            return data;
        }

        /// <summary>
        /// A block with a file reports its ID, path and whether it is visual; an empty block
        /// reports an empty list.
        /// </summary>
        public override async Task<BlockReportData> GetBlockDataForReport()
        {
            List<string> data = new List<string>();
            switch (currentFileType)
            {
                case FileType.Image:
                case FileType.Video:
                case FileType.Audio:
                    data.Add(currentFileID);
                    return GettingReportData(data);
            }

            return new BlockReportData(new BlockData(data, GetBlockType(), location, GetID(), GetAttachments()));
        }

        private BlockReportData GettingReportData(List<string> data)
        {
            var blockData = new BlockData(data, GetBlockType(), location, GetID(), GetAttachments());
            // Audio is the only file type counted as not visual.
            bool isVisual = currentFileType == FileType.Image || currentFileType == FileType.Video;
            return new BlockReportData(blockData, isVisual, currentFileID, currentFilePath);
        }

        /// <summary>
        /// True only when the block is in pupil mode and holds a file.
        /// </summary>
        public override bool IsSavingToProgress()
        {
            if (!pupilEditing)
                return false;
            switch (currentFileType)
            {
                case FileType.Image:
                case FileType.Video:
                case FileType.Audio:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The marker comes last, e.g. ["photo.png", "pupil_editing"], so SetMyDataToBlock finds
        /// the ID at index 0; with no file the list is just ["pupil_editing"].
        /// </summary>
        public override async Task<List<string>> GetMyProgressDataAsync()
        {
            List<string> progressData = new List<string>();
            if (!pupilEditing)
                return progressData;

            switch (currentFileType)
            {
                case FileType.Image:
                case FileType.Video:
                case FileType.Audio:
                    progressData.Add(currentFileID);
                    break;
            }

            progressData.Add("pupil_editing");
            return progressData;
        }

        /// <summary>
        /// Reads lists written by GetMyDataAsync or GetMyProgressDataAsync; whenever more than the
        /// marker is present, data[0] is the file ID.
        /// </summary>
        protected override async Task SetMyDataToBlock(List<string> data, string dlc, long studyID)
        {
            if (data.Contains("pupil_editing"))
            {
                SetPupilEditing(true);
                // A lone marker means pupil mode with no file, so nothing is loaded.
                if (data.Count == 1)
                    return;
            }

            // With a DLC, the study's bundled resource is tried first, chosen by the type the name
            // implies. A failed or unsupported attempt falls through to the local lookups.
            if (!string.IsNullOrEmpty(dlc))
            {
                string resourcePath = PictureRepository.GetResourcePathForStudyInDLC(dlc, studyID, data[0]);
                FileType fileType = GetFileType(data[0]);

                bool setFromResources = false;
                switch (fileType)
                {
                    case FileType.Image:
                        setFromResources = await TryGetImageFromResources(resourcePath, data[0]);
                        break;
                    case FileType.Audio:
                        setFromResources = await TryGetAudioFromResources(resourcePath, data[0]);
                        break;
                    case FileType.Video:
                        setFromResources = await TryGetVideoFromResources(resourcePath, data[0]);
                        break;
                }

                if (setFromResources)
                    return;
            }

            // Picture folders, sound folders and the archive report folder are tried in that
            // order; the first that finds the name supplies path.
            if (PictureRepository.Instance.TryGetPathInCustomOrTempDirByName(data[0], out string path)
                || SoundResourceLoader.Instance.TryGetPathInCustomOrTempDirByName(data[0], out path)
                || PictureRepository.Instance.TryGetPathFromArchiveReportFolder(data[0], out path))
            {
                // The bytes are read for every type, though only SetImage uses them.
                SetFile(path, File.ReadAllBytes(path), true, true);
            }
            else
            {
                Debug.LogError("Media not found. path " + data[0]);
            }
        }

        protected override void SwitchToolbarHandlerByMode()
        {
            SetBlockToChoosableState();
        }

        public override void ConfigureInnerObjects()
        {
            ConfigurePupilModeWatermarks();

            base.ConfigureInnerObjects();
        }

        /// <summary>
        /// While the block is empty the watermark follows pupil mode; choosing a file turns
        /// watermarks off.
        /// </summary>
        public void ConfigurePupilModeWatermarks()
        {
            if (currentFileType == FileType.None)
                watermarksSwitcher.SetPupilModeWatermark(pupilEditing);
        }

        /// <summary>
        /// Each resource attempt fills the block only on success and returns its flag to
        /// SetMyDataToBlock.
        /// </summary>
        private async Task<bool> TryGetImageFromResources(string resourcePath, string fileID)
        {
            var (value, sprite) = await PictureRepository.Instance.TryGetImageFromResources(resourcePath);
            if (value)
                SetImageFromResources(fileID, sprite);

            return value;
        }

        private async Task<bool> TryGetAudioFromResources(string resourcePath, string fileID)
        {
            var (value, audioClip) = await SoundResourceLoader.Instance.TryGetAudioFromResources(resourcePath);
            if (value)
                SetAudioFromResources(fileID, audioClip);

            return value;
        }

        private async Task<bool> TryGetVideoFromResources(string resourcePath, string fileID)
        {
            var (value, path) = await PictureRepository.Instance.TryGetVideoFromResources(resourcePath);
            if (value)
                SetVideoFromResources(fileID, path);

            return value;
        }

        /// <summary>
        /// Checks run in the order image, sound, video, and the first match wins. Null or empty
        /// names give None silently; unmatched names give None with an error log.
        /// </summary>
        private FileType GetFileType(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return FileType.None;

            if (FileExplorerManager.IsImageFile(fileName))
                return FileType.Image;
            if (FileExplorerManager.IsSoundFile(fileName))
                return FileType.Audio;
            if (FileExplorerManager.IsVideoFile(fileName))
                return FileType.Video;

            Debug.LogError("Media type not supported. path " + fileName);
            return FileType.None;
        }

        /// <summary>
        /// None marks an empty block.
        /// </summary>
        private enum FileType
        {
            None,
            Image,
            Video,
            Audio
        }
    }
}
