/*
 * Saves the study on the current canvas, either as a new study or as an update of the study it
 * already holds, and adds extra controls for writers and moderators. At Start the window builds a
 * role object, either at once or after the username check. The role then decides which save or
 * update path runs and what is shown each time the window opens. A writer role fills a DLC
 * dropdown, and the shared chosenDLC tuple sends saves to the paid or free upload. A moderator
 * role wraps the other role and adds the publish and reject section. All the save and update entry
 * points forward to role, so one of the init paths must have run first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NTextCat.Commons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class SaveStudyWindow : MonoBehaviour
    {
        [SerializeField]
        private GameObject content;
        
        [SerializeField, Header("Base Section")]
        private global::CL.UI.ActiveStudyNameController activeStudyNameController;
        [SerializeField]
        private Image logo;
        [SerializeField]
        private CanvasCL currentCanvas;
        [SerializeField]
        private GameObject updateButton;
        [SerializeField]
        private TMP_Text updateButtonLabel;
        [SerializeField]
        private StudyTagList studyTagList;
        
        [SerializeField, Header("Writer Section")]
        private GameObject writerSection;
        [SerializeField]
        private TMP_Dropdown addDlcDropdown;
        [SerializeField]
        private TMP_Text chosenDlcLabel;
        [SerializeField]
        private TMP_Text currentDlcLabel;
        [SerializeField]
        private TMP_Text personalText;
        [SerializeField]
        private TMP_Text rejectReasonText;
        
        [SerializeField, Header("Moderator Section")]
        private GameObject moderatorSection;
        [SerializeField]
        private Toggle forbiddenToggle;
        [SerializeField]
        private Toggle trashToggle;
        [SerializeField]
        private TMP_InputField reviewInputField;
        [SerializeField]
        private Button publishButton;
        [SerializeField]
        private TMP_Text publishButtonLabel;
        [SerializeField]
        private TMP_Text rejectButtonLabel;
        [SerializeField]
        private TMP_Text currentDlcLabelModerator;
        
        private const string UPDATE_BUTTON_LABEL = "newcl_label_1248";
        private const string PUBLISH_BUTTON_LABEL = "newcl_label_1249";
        private const string REJECT_BUTTON_LABEL = "newcl_label_1250";
        
        private const string HASHTAG_FOR_STUDY = " #";
        private const string IMAGE_FILES_FILTER_TEXT = "Image Files";
        private const string ALL_FILES_FILTER_TEXT = "All files";
        private const string ALL_FILES_FILTER_SYMBOL = "*";

        /// <summary>
        /// Single live window. Awake decides which instance keeps this slot.
        /// </summary>
        public static SaveStudyWindow Instance { get; protected set; }

        private IRole role;
        
        /// <summary>
        /// If an instance already exists, the newer copy destroys itself. The exception is when
        /// PreloaderContent.outOfAccount is set: then the newer copy replaces the old one as
        /// Instance.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                if (!PreloaderContent.outOfAccount)
                {
                    Destroy(gameObject);
                }
                else
                {
                    Instance = this;
                }
            }
        }

        /// <summary>
        /// When cl_school tokens are already available, the role is built now. Otherwise TryInit
        /// waits on OnUsernameChecked and EnterUnauthorized starts that check, so role stays null
        /// until the event fires.
        /// </summary>
        void Start()
        {
            if (Statistics.statistics.TokensAvailable(StatisticsProduct.cl_school.ToStringEnum()))
            {
                Init();
            }
            else
            {
                Statistics.statistics.OnUsernameChecked += TryInit;
                Statistics.statistics.EnterUnauthorized();
            }
        }

        /// <summary>
        /// The base role is chosen from the writer flag, and the moderator flag then wraps
        /// whichever base was picked. For example, a user who is both writer and moderator gets
        /// ModeratorRole(WriterRole).
        /// </summary>
        private void Init()
        {
            if (Statistics.statistics.UserWriter)
            {
                role = new WriterRole(this);
            }
            else
            {
                role = new UserRole(this);
            }
                
            if (Statistics.statistics.UserModerator)
            {
                role = new ModeratorRole(role, this);
            }
            
            role.Init();
        }

        /// <summary>
        /// An unauthorized result always gives a plain UserRole, whatever the writer or moderator
        /// flags say. An authorized result goes through the normal Init.
        /// </summary>
        private void TryInit(bool authorized, bool hasInternet)
        {
            if (!authorized)
            {
                role = new UserRole(this);
                role.Init();
            }
            else
            {
                Init();
            }
        }

        /// <summary>
        /// On opening, the update button is refreshed and chosenDLC is reset so a DLC picked during
        /// an earlier opening does not carry over. The role view and the tag list are also prepared
        /// before the content is shown. Closing only hides the content.
        /// </summary>
        public void SwitchSaveWindow()
        {
            if (!content.activeSelf)
            {
                SetupUpdateButton();
                chosenDLC = (false, "");
                role.OnWindowOpened();
                studyTagList.Init();
            }

            content.SetActive(!content.activeSelf);
        }

        /// <summary>
        /// The button only appears when the canvas holds a study. For example, study 42 gives the
        /// localized label followed by " #42".
        /// </summary>
        public void SetupUpdateButton()
        {
            if (!currentCanvas.IsStudyAvailable)
            {
                updateButton.SetActive(false);
            }
            else
            {
                updateButton.SetActive(true);
                updateButtonLabel.text = 
                    LanguageControl.languagecontrol.GetbyIndex(UPDATE_BUTTON_LABEL) + 
                    HASHTAG_FOR_STUDY + currentCanvas.CurrentStudyID.ToString();
            }
        }

        /// <summary>
        /// The explorer is limited to images, and OnFileChosen receives the chosen path and bytes.
        /// </summary>
        public void ChooseImage()
        {
            FileExplorerManager.Instance.ShowSystemFolderExplorerInDefaultDir(OnFileChosen, 
                FileExplorerManager.SystemExplorerSettings.OnlyImages);
        }
        
        /// <summary>
        /// Only paths that FileExplorerManager recognises as images reach LoadAndShowImage.
        /// Anything else is just logged.
        /// </summary>
        private void OnFileChosen(string filePath, byte[] bytes, bool correctFileSize)
        {
            if (FileExplorerManager.IsImageFile(filePath))
            {
                Debug.LogError("it's image");
                LoadAndShowImage(bytes);
            }
            else
            {
                Debug.LogError("unsupported file format");
            }
        }
        
        /// <summary>
        /// The 2x2 size is a placeholder, because Texture2D.LoadImage resizes the texture to the
        /// decoded image. The sprite then covers the whole texture with a centred pivot at 100
        /// pixels per unit, and preserveAspect stops the logo from stretching.
        /// </summary>
        private void LoadAndShowImage(byte[] bytes)
        {
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(bytes);
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), 
                new Vector2(0.5f, 0.5f), 100.0f);
            logo.sprite = sprite;
            logo.preserveAspect = true;
        }

        /// <summary>
        /// The returned Task is not awaited, so the button handler returns while the save is still
        /// running.
        /// </summary>
        public void SaveByButton()
        {
            role.SaveNewStudy(null);
        }

        public async Task SaveAsync()
        {
            await role.SaveNewStudy(null);
        }

        public void SaveWithCallback(Action callback)
        {
            role.SaveNewStudy(callback);
        }
        
        /// <summary>
        /// The label comes from the active name controller. Authorized users upload to the server,
        /// and both the window refresh and the callback wait for the upload to complete. Otherwise
        /// the study is stored locally: the callback runs right after the local upload starts, and
        /// its completion only refreshes the role view.
        /// </summary>
        private async Task SaveNewFreeStudy(Action callback)
        {
            Study study = await currentCanvas.GetStudyToSave();
            study.SetLabel(activeStudyNameController.NameOfCurrentStudy);
            
            Debug.Log("Statistics.statistics.IsAuthorized : " + Statistics.statistics.IsAuthorized);
            
            if (Statistics.statistics.IsAuthorized)
            {
                MainStudyRepository.Instance.UploadNewStudy(study, () =>
                {
                    UpdateInfoInSaveWindow();
                    callback?.Invoke();
                });
            }
            else
            {
                MainStudyRepository.Instance.UploadNewStudyLocally(study, () =>
                {
                    role.OnWindowOpened();
                });

                callback?.Invoke();
            }
        }
        
        /// <summary>
        /// chosenDLC.Item2 is passed as the DLC. It can be an empty string when the writer
        /// explicitly picked the empty first dropdown entry.
        /// </summary>
        private async Task SaveNewPaidStudy(Action callback)
        {
            Study study = await currentCanvas.GetStudyToSave();
            study.SetLabel(activeStudyNameController.NameOfCurrentStudy);
            
            MainStudyRepository.Instance.UploadNewPaidStudy(study, chosenDLC.Item2,
                () =>
                {
                    UpdateInfoInSaveWindow();
                    callback?.Invoke();
                });
        }
        
        public void UpdateStudyByButton()
        {
            role.UpdateStudy(null);
        }
        
        public async Task UpdateStudyAsync()
        {
            await role.UpdateStudy(null);
        }
        
        public void UpdateStudyWithCallback(Action callback)
        {
            role.UpdateStudy(callback);
        }
        
        /// <summary>
        /// SetID with the canvas's current ID makes the repository update that record instead of
        /// creating a new one. The callback runs as soon as UpdateStudy returns.
        /// </summary>
        private async Task UpdateFreeStudy(Action callback)
        {
            Study study = await currentCanvas.GetStudyToSave();
            study.SetLabel(activeStudyNameController.NameOfCurrentStudy);
            study.SetID(currentCanvas.CurrentStudyID);
            MainStudyRepository.Instance.UpdateStudy(study);
            callback?.Invoke();
        }
        
        /// <summary>
        /// The DLC is resolved in this order: the explicit dropdown choice, which may be ""; then
        /// the record in MainStudyRepository if it holds the study; then GetStudyDLC. For example,
        /// with no dropdown choice and study 42 stored in the main repository with dlc "X", the
        /// update uses "X".
        /// </summary>
        private async void UpdatePaidStudy(Action callback)
        {
            Study study = await currentCanvas.GetStudyToSave();
            study.SetLabel(activeStudyNameController.NameOfCurrentStudy);
            study.SetID(currentCanvas.CurrentStudyID);
            string newDlc = chosenDLC.Item1 ? chosenDLC.Item2 :
                MainStudyRepository.Instance.ContainsStudy(currentCanvas.CurrentStudyID)
                    ? MainStudyRepository.Instance.StudyById(currentCanvas.CurrentStudyID).dlc
                    : GetStudyDLC(currentCanvas.CurrentStudyID);
            MainStudyRepository.Instance.UpdatePaidStudy(study, newDlc);
            callback?.Invoke();
        }

        /// <summary>
        /// Dropdown index i maps straight to clDLC[i], because WriterRole.Init put "" at index 0
        /// before adding the options. Index 0 therefore clears the choice.
        /// </summary>
        public void OnDlcChosen(int index)
        {
            if (index == 0)
            {
                ClearAddedDLC();
            }
            else
            {
                chosenDLC = (true, clDLC[index]);
                chosenDlcLabel.text = chosenDLC.Item2;
            }
        }
        
        /// <summary>
        /// Item1 stays true, so clearing still counts as an explicit choice. SaveNewStudy then
        /// takes the paid path with "", and UpdatePaidStudy uses "" instead of the stored DLC.
        /// </summary>
        private void ClearAddedDLC()
        {
            chosenDLC = (true, "");
            chosenDlcLabel.text = "";
        }

        /// <summary>
        /// Item1 means the writer touched the dropdown during this opening, and Item2 is the DLC
        /// name chosen. SwitchSaveWindow resets it to (false, "") on every opening.
        /// </summary>
        private (bool, string) chosenDLC = (false, "");

        /// <summary>
        /// There are three cases. With no study, the fields are blanked. With a study the main
        /// repository does not hold, only the DLC is shown, through GetStudyDLC. Otherwise the
        /// personal flag, the reject reason of the draft-priority study and the stored DLC are
        /// shown.
        /// </summary>
        private void ShowInfoForWriter()
        {
            if (!currentCanvas.IsStudyAvailable)
            {
                personalText.text = "";
                rejectReasonText.text = "";
                currentDlcLabel.text = "";
                return;
            }
            if (!MainStudyRepository.Instance.ContainsStudy(currentCanvas.CurrentStudyID))
            {
                personalText.text = "";
                rejectReasonText.text = "";
                currentDlcLabel.text = GetStudyDLC(currentCanvas.CurrentStudyID);
                return;
            }
            StudyResponseData respData = MainStudyRepository.Instance.StudyById(currentCanvas.CurrentStudyID);
            personalText.text = respData.personal.ToString();
            Study study = respData.GetStudyWithDraftPriority(false);
            rejectReasonText.text = study.Review.RejectReasonAsString();
            currentDlcLabel.text = respData.dlc;
        }

        /// <summary>
        /// Filled by WriterRole.Init, with "" at index 0. It stays null for users who are not
        /// writers.
        /// </summary>
        private List<string> clDLC;

        /// <summary>
        /// Hides the section and returns false when the canvas has no study. Otherwise it labels
        /// the publish and reject buttons with "#id", for example "#42", shows the study's DLC and
        /// returns true.
        /// </summary>
        private bool TryShowModeratorSection()
        {
            if (!currentCanvas.IsStudyAvailable)
            {
                moderatorSection.SetActive(false);
                return false;
            }
            long id = currentCanvas.CurrentStudyID;
            publishButtonLabel.text = LanguageControl.languagecontrol.GetbyIndex(PUBLISH_BUTTON_LABEL)
                                      + HASHTAG_FOR_STUDY + id;
            rejectButtonLabel.text = LanguageControl.languagecontrol.GetbyIndex(REJECT_BUTTON_LABEL)
                                     + HASHTAG_FOR_STUDY + id;
            currentDlcLabelModerator.text = GetStudyDLC(id);
            moderatorSection.SetActive(true);
            return true;
        }
        
        /// <summary>
        /// Publishing is allowed only while both flags are off. Each handler receives just its own
        /// new state, so it reads the other toggle directly.
        /// </summary>
        public void OnForbiddenToggleSwitched(bool state)
        {
            publishButton.interactable = !state && !trashToggle.isOn;
        }
        
        public void OnTrashToggleSwitched(bool state)
        {
            publishButton.interactable = !state && !forbiddenToggle.isOn;
        }

        /// <summary>
        /// This check repeats the toggle rule in code, so publishing with the forbidden or trash
        /// flag set is refused even if the button is reached some other way. When the request
        /// completes, the window info and the repository tabs are refreshed.
        /// </summary>
        public void PublishStudy()
        {
            if (!currentCanvas.IsStudyAvailable)
            {
                Debug.LogError("Can't publish study without specified id");
                return;
            }
            
            if (forbiddenToggle.isOn || trashToggle.isOn)
            {
                Debug.LogError("Can't publish with rejective flags");
                return;
            }
            
            ReviewedPublishRequest request = GetPublishRequest(false);
            
            MainStudyRepository.Instance.PublishOrRejectStudy(request, () =>
            {
                UpdateInfoInSaveWindow();
                MainStudyRepository.Instance.UpdateTabs();
            });
        }
        
        /// <summary>
        /// Unlike publishing, rejection works with or without the flags set.
        /// </summary>
        public void RejectStudy()
        {
            if (!currentCanvas.IsStudyAvailable)
            {
                Debug.LogError("Can't reject study without specified id");
                return;
            }
            
            ReviewedPublishRequest request = GetPublishRequest(true);
            
            MainStudyRepository.Instance.PublishOrRejectStudy(request, () =>
            {
                UpdateInfoInSaveWindow();
                MainStudyRepository.Instance.UpdateTabs();
            });
        }

        /// <summary>
        /// PublishStudy passes false and RejectStudy passes true. The reason is built from the
        /// review text and both flags. The DLC set holds exactly one entry from GetStudyDLC, which
        /// may be "".
        /// </summary>
        private ReviewedPublishRequest GetPublishRequest(bool personal)
        {
            long id = currentCanvas.CurrentStudyID;
            return new ReviewedPublishRequest(id, personal,
                new RejectReason(reviewInputField.text, forbiddenToggle.isOn, trashToggle.isOn), 
                new HashSet<string> { GetStudyDLC(id) });
        }

        /// <summary>
        /// The list of the user's free studies is fetched again and then the role view is redrawn,
        /// so the view matches the updated repository. The fetched result itself is ignored.
        /// </summary>
        private void UpdateInfoInSaveWindow()
        {
            MainStudyRepository.Instance.GetAllMyFreeStudies(_ =>
            {
                role.OnWindowOpened();
            });
        }

        /// <summary>
        /// The temporary repository is checked first, then the DLC container. An empty string means
        /// neither of them knows the ID.
        /// </summary>
        private string GetStudyDLC(long id)
        {
            if (TemporaryStudyRepository.Instance.ContainsStudy(id))
            {
                return TemporaryStudyRepository.Instance.StudyById(id).dlc;
            }

            var (isContain, dlc) = ClDlcRepositoryContainer.Instance.ContainsStudy(id);
            if (isContain)
            {
                return dlc;
            }

            return "";
        }

        /// <summary>
        /// Always takes the free save and update paths. Init and OnWindowOpened do nothing, so
        /// neither the writer nor the moderator controls appear.
        /// </summary>
        private class UserRole : IRole
        {
            private SaveStudyWindow saveStudyWindow;

            public UserRole(SaveStudyWindow saveStudyWindow)
            {
                this.saveStudyWindow = saveStudyWindow;
            }

            public void Init()
            {
                
            }

            public async Task SaveNewStudy(Action callback)
            {
                await saveStudyWindow.SaveNewFreeStudy(callback);
            }

            public async Task UpdateStudy(Action callback)
            {
                await saveStudyWindow.UpdateFreeStudy(callback);
            }

            public void OnWindowOpened()
            {
                
            }
        }
        
        private class WriterRole : IRole
        {
            private SaveStudyWindow saveStudyWindow;

            public WriterRole(SaveStudyWindow saveStudyWindow)
            {
                this.saveStudyWindow = saveStudyWindow;
            }

            /// <summary>
            /// The empty entry at index 0 is what keeps dropdown indices aligned with clDLC in
            /// OnDlcChosen. AddOptions appends to the dropdown's existing options.
            /// </summary>
            public void Init()
            {
                saveStudyWindow.writerSection.SetActive(true);
                saveStudyWindow.clDLC = DLCsRepository.Instance.GetDlcsForProducts(StatisticsProduct.cl_school)[StatisticsProduct.cl_school];
                saveStudyWindow.clDLC.Insert(0, "");
                saveStudyWindow.addDlcDropdown.AddOptions(saveStudyWindow.clDLC);
            }

            /// <summary>
            /// Any explicit dropdown choice, including the empty entry, sends the save to the paid
            /// upload.
            /// </summary>
            public async Task SaveNewStudy(Action callback)
            {
                if (saveStudyWindow.chosenDLC.Item1)
                {
                    await saveStudyWindow.SaveNewPaidStudy(callback);
                }
                else
                {
                    await saveStudyWindow.SaveNewFreeStudy(callback);
                }
            }

            /// <summary>
            /// The free update runs only when all three hold: no explicit dropdown choice; the main
            /// repository does not hold the study with a non-empty DLC; and the DLC container does
            /// not list it. For example, a study known only to the container goes to
            /// UpdatePaidStudy, which resolves its DLC through GetStudyDLC. The paid branch is not
            /// awaited.
            /// </summary>
            public async Task UpdateStudy(Action callback)
            {
                if (!saveStudyWindow.chosenDLC.Item1 && 
                    !(MainStudyRepository.Instance.ContainsStudy(CanvasCL.Instance.CurrentStudyID) 
                               && !MainStudyRepository.Instance.StudyById(CanvasCL.Instance.CurrentStudyID).dlc.IsNullOrEmpty())
                    && !ClDlcRepositoryContainer.Instance.ContainsStudy(CanvasCL.Instance.CurrentStudyID).Item1)
                {
                    await saveStudyWindow.UpdateFreeStudy(callback);
                }
                else
                {
                    saveStudyWindow.UpdatePaidStudy(callback);
                }
            }

            public void OnWindowOpened()
            {
                saveStudyWindow.ShowInfoForWriter();
            }
        }
        
        /// <summary>
        /// Wraps another role and delegates every call to it. The only addition is the moderator
        /// section, which is shown after the wrapped role's own view on opening.
        /// </summary>
        private class ModeratorRole : IRole
        {
            private IRole baseCreatorRole;
            private SaveStudyWindow saveStudyWindow;
            
            public ModeratorRole(IRole baseCreatorRole, SaveStudyWindow saveStudyWindow)
            {
                this.baseCreatorRole = baseCreatorRole;
                this.saveStudyWindow = saveStudyWindow;
            }

            public void Init()
            {
                baseCreatorRole.Init();
            }

            public void OnWindowOpened()
            {
                baseCreatorRole.OnWindowOpened();
                saveStudyWindow.TryShowModeratorSection();
            }

            public async Task SaveNewStudy(Action callback)
            {
                await baseCreatorRole.SaveNewStudy(callback);
            }

            public async Task UpdateStudy(Action callback)
            {
                await baseCreatorRole.UpdateStudy(callback);
            }
        }
        
        /// <summary>
        /// The contract each role implements. The window calls Init once after building the role,
        /// and OnWindowOpened on every opening and after every refresh.
        /// </summary>
        private interface IRole
        {
            void Init();
            void OnWindowOpened();
            Task SaveNewStudy(Action callback);
            Task UpdateStudy(Action callback);
        }
    }
}
