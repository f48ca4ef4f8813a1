/*
 * Runs the file library window, which lists locally stored images, video, audio and documents and
 * passes the file the user picks back to whoever opened the window. Each Show call creates a mode
 * object derived from OpenedLibrary. The mode decides which file types are gathered from disk,
 * what the upload explorer offers, and where a chosen file goes. The mode gathers entries into
 * per-type lists, and the filter's enabled categories choose which lists reach the clickable list
 * view. Upload and delete both gather from disk again when they complete. Preview, playback and
 * delete confirmation are handled here directly.
 */
using Assets.Scripts.CL.Database;
using Assets.Scripts.CL.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;
using TMPro;
using UnityEngine.Video;

namespace Assets.Scripts.CL
{
    public class FileLibrary : MonoBehaviour, IFileLibrary, IFilterable
    {
        [SerializeField]
        private GameObject window;
        [SerializeField]
        private FileLibraryClickableListView fileList;
        [SerializeField]
        private GameObject bigImageWindow;
        [SerializeField]
        private Image bigImage;
        [SerializeField]
        private Image bigImageBackground;
        [SerializeField]
        private AudioSource audioSource;
        [SerializeField]
        private GameObject videoPlayerPanel;
        [SerializeField]
        private IntegratedVideoPlayer integratedVideoPlayer;
        [SerializeField]
        private UnityEngine.Video.VideoPlayer videoPlayerImage;
        [SerializeField]
        private FileLibraryFilter filter;
        [SerializeField]
        private Text openLibraryButtonText;

        [Header("File removal")]
        [SerializeField]
        private GameObject deleteFilePanel;
        [SerializeField]
        private TMP_Text deleteFileLabel;
        /// <summary>
        /// Localization key looked up through LanguageControl; the delete prompt is built as that
        /// text, a space, the file ID and a question mark.
        /// </summary>
        private const string DELETE_FILE_LABEL = "interface_label_778";

        /// <summary>
        /// The current mode, replaced on every Show call. It stays null until the first Show call,
        /// and it also holds the gathered file lists that filter changes read from.
        /// </summary>
        private OpenedLibrary openedLibrary;

        private const string EVENT_LOCATION = "FileLibrary";

        /// <summary>
        /// Set by OpenDeleteFileWindow and read later by DeleteFile, so the confirmation panel acts
        /// on the file that was last selected for deletion.
        /// </summary>
        private string fileToDeleteID;
        private FileListEntryType fileToDeleteType;

        /// <summary>
        /// Assigned in Awake through SingletonHelper; the entry GUIs reach the library through this
        /// property.
        /// </summary>
        public static IFileLibrary Instance { get; private set; }

        public UnityEngine.Video.VideoPlayer MediaPlayer { get => videoPlayerImage; }

        #region Init
        void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance);
            // Keeps the library button caption in step with the download queue, even while the
            // window is closed.
            PictureRepository.Instance.CustomImageDownloaded += OnCustomImageDownloaded;
        }

        /// <summary>
        /// Shows how many downloads are still queued: with 3 left the caption is "File Library, DL:
        /// 3", and when the count reaches 0 it goes back to "File Library".
        /// </summary>
        private void OnCustomImageDownloaded(string id, bool success, int downloadsInQueue)
        {
            if (downloadsInQueue > 0)
            {
                openLibraryButtonText.text = $"File Library, DL: {downloadsInQueue}";
            }
            else
            {
                openLibraryButtonText.text = $"File Library";
            }
        }

        void Start()
        {
            // Creates the filter's categories, all enabled. Until this runs the filter has no
            // categories, so GetEnabledCategories returns an empty list and nothing would be
            // listed.
            filter.Init(this);
        }
        #endregion

        #region IFilterable

        /// <summary>
        /// Only filters the lists already gathered and does not read the disk again, so toggling a
        /// category is cheap and does not pick up new files.
        /// </summary>
        public void OnFilterChanged(List<FileListEntryType> enabledTypes)
        {
            SetDataToList(enabledTypes);
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Метод для открытия библиотеки извне с коллбеком на выбор документа.
        /// </summary>
        /// <param name="callback">Коллбэк для того, чтобы понять какой документ выбрал пользователь</param>
        public void ShowFileLibraryForDocuments(Action<string> callback)
        {
            SendEvent(UserEventType.EventType.In, "Open file library by text block");
            // The mode has to be assigned before RecreateAndShowList, which gathers through it;
            // the callback receives the ID of the chosen document.
            openedLibrary = new LibraryOpenedForDocument(this, callback);
            window.SetActive(true);
            RecreateAndShowList();
        }

        public void ShowFileLibraryByBlock(IMediaReceiverBlock mediaReceiver)
        {
            SendEvent(UserEventType.EventType.In, "Open file library by media block");
            // Media mode allows audio, image and video, and sends the choice to the given receiver
            // block instead of to a callback.
            openedLibrary = new LibraryOpenedByMediaBlock(mediaReceiver, this);
            window.SetActive(true);
            RecreateAndShowList();
        }

        public void CloseFileLibraryByButton()
        {
            SendEvent(UserEventType.EventType.Out, "Close file library by button");
            SetWindowState(false);
        }

        public void SendEvent(UserEventType.EventType eventType, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }
        #endregion

        /// <summary>
        /// Reads the file IDs from disk again for the current mode, then applies the filter's
        /// current categories; used on open, after upload and after delete.
        /// </summary>
        private void RecreateAndShowList()
        {
            openedLibrary.GatherFiles();
            SetDataToList();
        }

        private void SetDataToList()
        {
            fileList.DataElements = openedLibrary.GetFilesToShow(filter.GetEnabledCategories());
        }

        private void SetDataToList(List<FileListEntryType> enabledCategoriesInFilter)
        {
            fileList.DataElements = openedLibrary.GetFilesToShow(enabledCategoriesInFilter);
        }

        private void SetWindowState(bool state)
        {
            window.SetActive(state);
        }

        public void PlayVideo(string fileID)
        {
            // The return value of the lookup is not checked; whatever path it produces is handed
            // to the integrated player. The player gets an empty extra list and a no-op completion
            // action.
            PictureRepository.Instance.TryGetPathInCustomOrTempDirByName(fileID, out var videoPath);
            integratedVideoPlayer.SetAndShowVideo(videoPath, fileID, new List<string>(), () => { });
            videoPlayerPanel.SetActive(true);
        }

        /// <summary>
        /// With useDominantColor the backdrop behind the zoomed image takes the sprite's dominant
        /// color; otherwise it is white.
        /// </summary>
        public void ZoomImageIn(Sprite sprite, bool useDominantColor)
        {
            if (useDominantColor)
            {
                bigImageBackground.color = DominantColorDetector.GetDominantColor(sprite);
            }
            else
            {
                bigImageBackground.color = Color.white;
            }
            bigImage.sprite = sprite;
            bigImageWindow.SetActive(true);
        }

        public void OnImageZoomOut()
        {
            bigImageWindow.SetActive(false);
            // Releasing the sprite reference on close keeps the zoom window from holding on to the
            // last image.
            bigImage.sprite = null;
        }

        public void PlayAudio(string fileID)
        {
            // The current sound is stopped first so two previews don't overlap; PlayOneShot is
            // passed as the callback and runs once the clip has been loaded from the path.
            audioSource.Stop();
            SoundResourceLoader.Instance.TryGetPathInCustomOrTempDirByName(fileID, out var soundPath);
            SoundResourceLoader.Instance.GetAudioFromPath(soundPath, audioSource, new Action<AudioClip>(audioSource.PlayOneShot));
        }

        public void OpenDeleteFileWindow(string fileID, FileListEntryType type)
        {
            fileToDeleteID = fileID;
            fileToDeleteType = type;
            deleteFileLabel.text = LanguageControl.languagecontrol.GetbyIndex(DELETE_FILE_LABEL) + " " + fileID + "?";
            deleteFilePanel.SetActive(true);
        }

        public void DeleteFile()
        {
            deleteFilePanel.SetActive(false);
            // The panel is hidden before the delete request starts; when the manager reports
            // completion the list is gathered from disk again so the removed file disappears.
            StudyMediaManager.Instance.DeleteFile(fileToDeleteID, fileToDeleteType, () => RecreateAndShowList());
        }

        public void AddNewFile()
        {
            // Uploads go through the mode, so the system explorer offers media in media mode and
            // documents in document mode. On success a short "ok" message is shown and the list is
            // rebuilt.
            openedLibrary.OpenFileExplorerToUploadFile(() =>
            {
                ConnectionStatus.Instance.ShowGreenMessage("ok");
                RecreateAndShowList();
            });
        }

        #region Chose
        /// <summary>
        /// Each of these forwards to the current mode; a mode ignores the file types it does not
        /// handle.
        /// </summary>
        public void OnImageChosen(string fileID, Sprite sprite)
        {
            openedLibrary.OnImageChosen(fileID, sprite);
        }

        public void OnAudioChosen(string fileID)
        {
            openedLibrary.OnAudioChosen(fileID);
        }

        public void OnVideoChosen(string fileID)
        {
            openedLibrary.OnVideoChosen(fileID);
        }

        public void OnDocumentChosen(string fileID)
        {
            openedLibrary.OnDocumentChosen(fileID);
        }
        #endregion

        /// <summary>
        /// Base for the two opening modes. Subclass constructors must set allowedTypes and
        /// fileTypesToShowInExplorer, because GatherFiles and the upload call read them.
        /// </summary>
        private abstract class OpenedLibrary
        {
            protected List<FileListEntryType> allowedTypes;
            protected FileLibrary libraryLogic;
            protected FileExplorerManager.SystemExplorerSettings fileTypesToShowInExplorer;
            public abstract void OnImageChosen(string fileID, Sprite sprite);
            public abstract void OnVideoChosen(string fileID);
            public abstract void OnAudioChosen(string fileID);
            public abstract void OnDocumentChosen(string fileID);

            /// <summary>
            /// These lists start empty and GatherFiles refills only the allowed types. Types that
            /// are not allowed therefore stay empty, and enabling them in the filter shows nothing.
            /// </summary>
            private List<FileListEntryData> images = new List<FileListEntryData>();
            private List<FileListEntryData> video = new List<FileListEntryData>();
            private List<FileListEntryData> audio = new List<FileListEntryData>();
            private List<FileListEntryData> documents = new List<FileListEntryData>();
            
            protected OpenedLibrary(FileLibrary libraryLogic)
            {
                this.libraryLogic = libraryLogic;
            }

            /// <summary>
            /// Builds a new list for each allowed type from that type's repository on disk; the
            /// lists of other types are left as they are.
            /// </summary>
            public void GatherFiles()
            {
                if (allowedTypes.Contains(FileListEntryType.Image))
                {
                    images = new List<FileListEntryData>(GetImageEntries());
                }
                if (allowedTypes.Contains(FileListEntryType.Video))
                {
                    video = new List<FileListEntryData>(GetVideoEntries());
                }
                if (allowedTypes.Contains(FileListEntryType.Audio))
                {
                    audio = new List<FileListEntryData>(GetAudioEntries());
                }
                if (allowedTypes.Contains(FileListEntryType.Document))
                {
                    documents = new List<FileListEntryData>(GetDocumentEntries());
                }
            }

            private IEnumerable<FileListEntryData> GetImageEntries()
            {
                var fileIDs = PictureRepository.Instance.GetCustomImagesOnHdd();
                return CreateFileList(fileIDs, FileListEntryType.Image);
            }
            private IEnumerable<FileListEntryData> GetVideoEntries()
            {
                var fileIDs = PictureRepository.Instance.GetCustomVideoOnHdd();
                return CreateFileList(fileIDs, FileListEntryType.Video);
            }
            private IEnumerable<FileListEntryData> GetAudioEntries()
            {
                var fileIDs = SoundResourceLoader.Instance.GetCustomSpeechesInHdd();
                return CreateFileList(fileIDs, FileListEntryType.Audio);
            }
            private IEnumerable<FileListEntryData> GetDocumentEntries()
            {
                var fileIDs = PictureRepository.Instance.GetCustomDocumentsOnHdd();
                return CreateFileList(fileIDs, FileListEntryType.Document);
            }

            private List<FileListEntryData> CreateFileList(List<string> fileIDs, FileListEntryType type)
            {
                var allPathsToShow = new List<FileListEntryData>();
                foreach (var fileID in fileIDs)
                {
                    // A file with markup data gets that data's tag; a file without it gets an
                    // empty tag.
                    var assignedTag = CustomMarkup.Instance.TryGetData(fileID).Item1 ? CustomMarkup.Instance.TryGetData(fileID).Item2.GetTag() : string.Empty;
                    allPathsToShow.Add(new FileListEntryData(fileID, assignedTag, type));
                }
                return allPathsToShow;
            }

            /// <summary>
            /// Concatenates the cached lists in a fixed order: images, audio, video, documents. The
            /// order of the argument does not matter. With only Video and Image enabled, the result
            /// is every image entry followed by every video entry.
            /// </summary>
            public List<FileListEntryData> GetFilesToShow(List<FileListEntryType> enabledTypesInFilter)
            {
                List<FileListEntryData> filesToShow = new List<FileListEntryData>();
                if (enabledTypesInFilter.Contains(FileListEntryType.Image))
                {
                    filesToShow.AddRange(images);
                }
                if (enabledTypesInFilter.Contains(FileListEntryType.Audio))
                {
                    filesToShow.AddRange(audio);
                }
                if (enabledTypesInFilter.Contains(FileListEntryType.Video))
                {
                    filesToShow.AddRange(video);
                }
                if (enabledTypesInFilter.Contains(FileListEntryType.Document))
                {
                    filesToShow.AddRange(documents);
                }

                return filesToShow;
            }

            public void OpenFileExplorerToUploadFile(Action successCallback)
            {
                StudyMediaManager.Instance.OpenFileExplorerToUploadFile(successCallback, fileTypesToShowInExplorer);
            }
        }

        /// <summary>
        /// Mode opened from a media block: lists audio, images and video and hands the chosen one
        /// to the block.
        /// </summary>
        private class LibraryOpenedByMediaBlock : OpenedLibrary
        {
            private readonly IMediaReceiverBlock currentMediaReceiver;

            public LibraryOpenedByMediaBlock(IMediaReceiverBlock mediaReceiver, FileLibrary libraryLogic) : base(libraryLogic)
            {
                currentMediaReceiver = mediaReceiver;
                allowedTypes = new List<FileListEntryType> { FileListEntryType.Audio, FileListEntryType.Image, FileListEntryType.Video };
                fileTypesToShowInExplorer = FileExplorerManager.SystemExplorerSettings.MediaForNCL;
            }

            /// <summary>
            /// Logs the close event, passes the file to the receiver and then hides the window; the
            /// three choice handlers below follow the same sequence.
            /// </summary>
            public override void OnImageChosen(string fileID, Sprite sprite)
            {
                libraryLogic.SendEvent(UserEventType.EventType.Out, "Close file library by choosing file");
                currentMediaReceiver.OnImageChosenFromLibrary(fileID, sprite);
                libraryLogic.SetWindowState(false);
            }
            public override void OnVideoChosen(string fileID)
            {
                libraryLogic.SendEvent(UserEventType.EventType.Out, "Close file library by choosing file");
                currentMediaReceiver.OnVideoChosenFromLibrary(fileID);
                libraryLogic.SetWindowState(false);
            }
            public override void OnAudioChosen(string fileID)
            {
                libraryLogic.SendEvent(UserEventType.EventType.Out, "Close file library by choosing file");
                currentMediaReceiver.OnAudioChosenFromLibrary(fileID);
                libraryLogic.SetWindowState(false);
            }

            /// <summary>
            /// Documents are not offered in this mode, so a document choice has no effect.
            /// </summary>
            public override void OnDocumentChosen(string fileID)
            {
                // do nothing
            }
        }

        /// <summary>
        /// Mode opened from a text block: lists only documents and returns the chosen ID through
        /// the callback given at open time.
        /// </summary>
        private class LibraryOpenedForDocument : OpenedLibrary
        {
            private Action<string> callbackForChosenFile;

            public LibraryOpenedForDocument(FileLibrary libraryLogic, Action<string> callbackForChosenFile) : base(libraryLogic)
            {
                allowedTypes = new List<FileListEntryType> { FileListEntryType.Document };
                fileTypesToShowInExplorer = FileExplorerManager.SystemExplorerSettings.Documents;
                this.callbackForChosenFile = callbackForChosenFile;
            }

            public override void OnImageChosen(string fileID, Sprite sprite)
            {
                // do nothing
            }
            public override void OnVideoChosen(string fileID)
            {
                // do nothing
            }
            public override void OnAudioChosen(string fileID)
            {
                // do nothing
            }
            public override void OnDocumentChosen(string fileID)
            {
                libraryLogic.SendEvent(UserEventType.EventType.Out, "Close file library by choosing file");
                // The callback runs before the window is hidden, so it sees the library still
                // open.
                callbackForChosenFile(fileID);
                libraryLogic.SetWindowState(false);
            }
        }
    }
}
