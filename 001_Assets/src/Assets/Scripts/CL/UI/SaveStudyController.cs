/*
 * Drives a save window whose sections and save paths depend on the current mode intention and the
 * user's license flags. Opening the window runs InitRole, which picks a role object for free,
 * paid-by-DLC or editor saving, and then ShowSections, which toggles each UI section. Every save
 * takes the study from CanvasCL.Instance.GetStudyToSave, stamps it with the active study name and,
 * for updates, the current id, then hands it to MainStudyRepository. Completion callbacks usually
 * go through UpdateInfoInSaveWindow, which reopens the window so it shows refreshed data. The
 * chosen DLC and the moderated study's flags are kept in fields between the opening of the window
 * and the button presses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CL;
using CL.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class SaveStudyController : MonoBehaviour
    {
        [SerializeField] GameObject content;

        [Header("Base Section")]
        [SerializeField] GameObject baseSection;
        [SerializeField] Button saveNewStudyButton;
        [SerializeField] Button updateStudyButton;
        [SerializeField] TMP_Text updateButtonLabel;
        [SerializeField] TMP_Text studyTitle;

        [Header("Writer Section")]
        [SerializeField] GameObject writerSection;
        [SerializeField] TMP_Dropdown addDlcDropdown;
        [SerializeField] TMP_Text chosenDlcLabel;
        [SerializeField] TMP_Text currentDlcLabel;
        [SerializeField] TMP_Text personalText;
        [SerializeField] TMP_Text rejectReasonText;

        [Header("Editor Section")] 
        [SerializeField] GameObject editorSection;
        [SerializeField] TMP_Text currentDlcLabelModerator;
        
        [Header("Moderator Section")]
        [SerializeField] GameObject moderatorSection;
        [SerializeField] Toggle forbiddenToggle;
        [SerializeField] Toggle trashToggle;
        [SerializeField] TMP_InputField reviewInputField;
        [SerializeField] TMP_Text publishButtonLabel;
        [SerializeField] TMP_Text rejectButtonLabel;
        [SerializeField] Button publishButton;
        [SerializeField] Button unpublishButton;

        /// <summary>
        /// Localization keys resolved through LanguageControl.languagecontrol.GetbyIndex, or shown
        /// through RedProgramMessageShow.
        /// </summary>
        const string UPDATE_BUTTON_LABEL = "newcl_label_1248";
        const string PUBLISH_BUTTON_LABEL = "newcl_label_1249";
        const string REJECT_BUTTON_LABEL = "newcl_label_1501";
        const string SHOULD_CHOOSE_DLC_LABEL = "newcl_label_1491";

        /// <summary>
        /// Put between a localized label and the study id, so the id 42 gives "&lt;label&gt; #42".
        /// </summary>
        const string HASHTAG_FOR_STUDY = " #";

        const string IMAGE_FILES_FILTER_TEXT = "Image Files";
        const string ALL_FILES_FILTER_TEXT = "All files";
        const string ALL_FILES_FILTER_SYMBOL = "*";
        const string EVENT_LOCATION = "SaveStudyController";

        /// <summary>
        /// Set in Awake; a second controller replaces this only while PreloaderContent.outOfAccount
        /// is true.
        /// </summary>
        public static SaveStudyController Instance { get; protected set; }

        (bool, string) chosenDLC = (false, "");
        (bool personal, bool forDraft) moderatedStudyState = (false, false);

        /// <summary>
        /// Strategy for the save and update buttons, rebuilt by InitRole; SaveByButton and
        /// UpdateStudyByButton use whatever the last InitRole left here.
        /// </summary>
        IRole role;
        /// <summary>
        /// Mirrors the dropdown options one to one, with a blank entry at index 0, so a dropdown
        /// index maps straight into this list.
        /// </summary>
        List<string> clDLCs;
        [Header("Additional Header")]
        [SerializeField] GameObject additionalHeader;
        [Header("Tags Section")]
        [SerializeField] StudyChosenTagList studyChosenTagList;
        [SerializeField] ActiveStudyNameController activeStudyNameController;
        [SerializeField] GameObject tagsSection;


        /// <summary>
        /// The first instance claims Instance; a later one takes it over only when
        /// PreloaderContent.outOfAccount is set, and otherwise destroys its own GameObject.
        /// </summary>
        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                if (PreloaderContent.outOfAccount)
                {
                    Instance = this;
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }

        /// <summary>
        /// ContentCreation gives a WriterRole for writers and a UserRole for everyone else, and
        /// ReviewAndEdit gives an EditorRole. For any other intention the role keeps the value from
        /// the previous call.
        /// </summary>
        void InitRole()
        {
            ModeIntention intention = CanvasCL.Mode.GetIntention();
            if (intention == ModeIntention.Edit_ContentCreation)
            {
                if (Authorization.OfflineLicenseController.IsUserWriter)
                {
                    role = new WriterRole(this);
                }
                else
                {
                    role = new UserRole(this);
                }
            }
            else if (intention == ModeIntention.Edit_ReviewAndEdit)
            {
                role = new EditorRole(this);
            }

            // A moderator wraps whatever creator role was chosen, or the user role when none was
            // chosen yet, and delegates to it.
            if (Authorization.OfflineLicenseController.IsUserModerator)
            {
                role = new ModeratorRole(role ?? new UserRole(this));
            }
            
            // Init must run before any save call, because the writer and editor roles fill clDLCs
            // and the dropdown here.
            role.Init();
        }

        /// <summary>
        /// The role is built before the sections are shown, so the DLC dropdown is filled by the
        /// time the writer section reads it.
        /// </summary>
        void OnWindowOpened()
        {
            InitRole();
            chosenDLC = (false, "");

            ShowSections();
        }

        /// <summary>
        /// Each TryShow method sets its own section's active state from scratch, so they can run in
        /// any order. The additional header and the base section are complementary: the two
        /// moderation intentions show only the header.
        /// </summary>
        void ShowSections()
        {
            TryShowAdditionalHeader();
            TryShowBaseSection();
            TryShowTagsSection();
            TryShowWriterSection();
            TryShowEditorSection();
            TryShowModeratorSection();
        }

        bool TryShowAdditionalHeader()
        {
            bool show = CanvasCL.Mode.GetIntention() == ModeIntention.Edit_ContentModeration || CanvasCL.Mode.GetIntention() == ModeIntention.Edit_DraftModeration;
 
            if (show)
            {
                studyTitle.text = activeStudyNameController.NameOfCurrentStudy;
            }
            additionalHeader.SetActive(show);
            return show;
        }

        bool TryShowBaseSection()
        {
            bool show = CanvasCL.Mode.GetIntention() != ModeIntention.Edit_ContentModeration
                        && CanvasCL.Mode.GetIntention() != ModeIntention.Edit_DraftModeration;
            if (show)
            {
                SetupUpdateButton();
                // The save-as-new button appears only while creating content; in review mode only
                // the update button can be shown.
                bool enableCreationButton = CanvasCL.Mode.GetIntention() == ModeIntention.Edit_ContentCreation;
                saveNewStudyButton.gameObject.SetActive(enableCreationButton);
            }

            baseSection.SetActive(show);
            return show;
        }

        bool TryShowTagsSection()
        {
            bool show = true;
            // Reinitialized on every open so the tag list reflects the current study.
            studyChosenTagList.Init();
            tagsSection.SetActive(show);
            return show;
        }

        bool TryShowWriterSection()
        {
            bool show = false;
            if (!Authorization.OfflineLicenseController.IsUserWriter)
            {
                show = false;
            }
            else
            {
                // Writers see this section only in ContentCreation, and it is filled by
                // ShowInfoForWriter at that point.
                show = CanvasCL.Mode.GetIntention() == ModeIntention.Edit_ContentCreation;
                if (show)
                {
                    ShowInfoForWriter();
                }
            }

            writerSection.SetActive(show);
            return show;
        }

        bool TryShowEditorSection()
        {
            bool show = false;
            if (!Authorization.OfflineLicenseController.IsUserEditor)
            {
                show = false;
            }
            else
            {
                show = CanvasCL.Mode.GetIntention() == ModeIntention.Edit_ReviewAndEdit;
            }

            editorSection.SetActive(show);
            return show;
        }

        bool TryShowModeratorSection()
        {
            bool show = false;
            if (!Authorization.OfflineLicenseController.IsUserModerator)
            {
                show = false;
            }
            else
            {
                // Shown only to moderators in either moderation intention; InitModeratorSection
                // fills the buttons, review text and DLC label.
                show = CanvasCL.Mode.GetIntention() == ModeIntention.Edit_ContentModeration
                       || CanvasCL.Mode.GetIntention() == ModeIntention.Edit_DraftModeration;
                if (show)
                {
                    InitModeratorSection();
                }
            }

            moderatorSection.SetActive(show);
            return show;
        }

        public void SwitchSaveWindow()
        {
            // The state is read before the toggle, so OnWindowOpened fills the sections while the
            // content is still hidden, and then SetActive shows it.
            if (!content.activeSelf)
            {
                SendEvent(UserEventType.EventType.In, "Open save study window");
                OnWindowOpened();
            }
            else
            {
                SendEvent(UserEventType.EventType.Out, "Close save study window");
            }
            content.SetActive(!content.activeSelf);
        }

        /// <summary>
        /// Hides the update button when there is no current study; otherwise the label becomes the
        /// localized text followed by " #" and CurrentStudyID.
        /// </summary>
        public void SetupUpdateButton()
        {
            if (!CanvasCL.Instance.IsStudyAvailable)
            {
                updateStudyButton.gameObject.SetActive(false);
                return;
            }
            
            updateStudyButton.gameObject.SetActive(true);
            updateButtonLabel.text = LanguageControl.languagecontrol.GetbyIndex(UPDATE_BUTTON_LABEL) + HASHTAG_FOR_STUDY + CanvasCL.Instance.CurrentStudyID;
        }

        public void SaveByButton()
        {
            // Relies on the role set when the window was opened; on completion the window info is
            // refreshed.
            role.SaveNewStudy(UpdateInfoInSaveWindow);
        }

        /// <summary>
        /// Calls InitRole first because it can run without the window ever being opened, for
        /// example when saving on exit.
        /// </summary>
        public async Task SaveAsync()
        {
            InitRole();
            await role.SaveNewStudy();
        }

        public void SaveStudyFromPopUp(Action callback)
        {
            InitRole();
            role.SaveNewStudy(callback);
        }

        /// <summary>
        /// When authorized, the study is uploaded and callback goes to the repository. Otherwise
        /// the study is saved locally with the new-study flag true and OnWindowOpened as that
        /// call's completion, and callback is invoked as soon as SaveStudyLocally returns.
        /// </summary>
        async Task SaveNewFreeStudy(Action callback)
        {
            Study studyToSave = await CanvasCL.Instance.GetStudyToSave();
            studyToSave.SetLabel(activeStudyNameController.NameOfCurrentStudy);
            Debug.Log("Statistics.statistics.IsAuthorized : " + Authorization.AuthorizationController.Instance.IsAuthorized);
            if (Authorization.AuthorizationController.Instance.IsAuthorized)
                MainStudyRepository.Instance.UploadNewStudy(studyToSave, callback);
            else
            {
                MainStudyRepository.Instance.SaveStudyLocally(studyToSave, true, OnWindowOpened);
                callback?.Invoke();
            }
        }

        /// <summary>
        /// Reached from WriterRole only when chosenDLC.Item1 is true, so chosenDLC.Item2 names the
        /// DLC to upload into.
        /// </summary>
        async Task SaveNewPaidStudy(Action callback)
        {
            Study studyToSave = await CanvasCL.Instance.GetStudyToSave();
            studyToSave.SetLabel(activeStudyNameController.NameOfCurrentStudy);
            MainStudyRepository.Instance.UploadNewPaidStudy(studyToSave, chosenDLC.Item2, () =>
            {
                UpdateInfoInSaveWindow();
                callback?.Invoke();
            });
        }

        public void UpdateStudyByButton()
        {
            role.UpdateStudy(null);
        }

        public async Task UpdateStudyOnExitAsync()
        {
            InitRole();
            await role.UpdateStudy();
        }

        public void UpdateStudyFromPopUp(Action callback)
        {
            InitRole();
            role.UpdateStudy(callback);
        }

        /// <summary>
        /// Same flow as SaveNewFreeStudy, except that the id is set and the local save passes false
        /// for the new-study flag.
        /// </summary>
        async Task UpdateFreeStudy(Action callback)
        {
            Study studyToSave = await CanvasCL.Instance.GetStudyToSave();
            studyToSave.SetLabel(activeStudyNameController.NameOfCurrentStudy);
            studyToSave.SetID(CanvasCL.Instance.CurrentStudyID);
            if (Authorization.AuthorizationController.Instance.IsAuthorized)
                MainStudyRepository.Instance.UpdateStudy(studyToSave, callback);
            else
            {
                MainStudyRepository.Instance.SaveStudyLocally(studyToSave, false, OnWindowOpened);
                callback?.Invoke();
            }
        }

        /// <summary>
        /// Declared async void, so WriterRole.UpdateStudy cannot await it and returns before the
        /// upload is requested.
        /// </summary>
        async void UpdatePaidStudy(Action successCallback)
        {
            Study studyToSave = await CanvasCL.Instance.GetStudyToSave();
            studyToSave.SetLabel(activeStudyNameController.NameOfCurrentStudy);
            studyToSave.SetID(CanvasCL.Instance.CurrentStudyID);
            // A DLC picked in the dropdown overrides the one already stored for the study. When
            // nothing is picked and the study is not in MainStudyRepository, the DLC holding it
            // is used.
            string dlc = chosenDLC.Item1
                ? chosenDLC.Item2
                : MainStudyRepository.Instance.ContainsStudy(CanvasCL.Instance.CurrentStudyID)
                    ? MainStudyRepository.Instance.StudyById(CanvasCL.Instance.CurrentStudyID).dlc
                    : ClDlcRepositoryContainer.Instance.TryFindStudy(CanvasCL.Instance.CurrentStudyID).Item2;
            MainStudyRepository.Instance.UpdatePaidStudy(studyToSave, dlc, successCallback);
        }

        /// <summary>
        /// Passes false to UpdateStudyAsEditor, whereas UpdateAndSendStudyToModerator passes true
        /// for the same call.
        /// </summary>
        async void UpdatePaidStudyAsEditor(Action successCallback)
        {
            Study studyToSave = await CanvasCL.Instance.GetStudyToSave();
            studyToSave.SetLabel(activeStudyNameController.NameOfCurrentStudy);
            studyToSave.SetID(CanvasCL.Instance.CurrentStudyID);
            MainStudyRepository.Instance.UpdateStudyAsEditor(studyToSave, false, successCallback);
        }

        /// <summary>
        /// Index 0 is the blank option inserted by the role's Init, and it clears the choice; any
        /// other index, for example 2, selects clDLCs[2].
        /// </summary>
        public void OnDlcChosen(int index)
        {
            if (index == 0)
            {
                ClearChosenDLC();
                return;
            }

            chosenDLC = (true, clDLCs[index]);
            chosenDlcLabel.text = chosenDLC.Item2;
        }

        void ClearChosenDLC()
        {
            chosenDLC = (false, "");
            chosenDlcLabel.text = "";
        }

        /// <summary>
        /// Clears any earlier DLC pick, then blanks the labels when there is no current study or
        /// MainStudyRepository does not hold it, because StudyById below needs the study to be
        /// present.
        /// </summary>
        void ShowInfoForWriter()
        {
            ClearChosenDLC();
            
            if (!CanvasCL.Instance.IsStudyAvailable
                || !MainStudyRepository.Instance.ContainsStudy(CanvasCL.Instance.CurrentStudyID))
            {
                personalText.text = "";
                rejectReasonText.text = "";
                currentDlcLabel.text = "";
                return;
            }
            
            StudyResponseData studyData = MainStudyRepository.Instance.StudyById(CanvasCL.Instance.CurrentStudyID);
            personalText.text = studyData.personal.ToString();
            // The draft version is preferred when it exists, so the reject reason shown is the one
            // on the draft.
            Study currentStudy = studyData.GetStudyWithDraftPriority(false);
            rejectReasonText.text = currentStudy.Review.RejectReasonAsString();
            currentDlcLabel.text = studyData.dlc;
        }

        /// <summary>
        /// New studies go to the editor under the DLC picked in the dropdown; SendStudyToEditor has
        /// already required one.
        /// </summary>
        async Task SaveNewStudyAndSendToEditor()
        {
            Study studyToSave = await CanvasCL.Instance.GetStudyToSave();
            studyToSave.SetLabel(activeStudyNameController.NameOfCurrentStudy);
            MainStudyRepository.Instance.CreateNewStudyAndSendToEditor(studyToSave, 
                chosenDLC.Item2, OnWindowOpened);
        }

        async Task UpdateStudyAndSendToEditor()
        {
            Study studyToSave = await CanvasCL.Instance.GetStudyToSave();
            studyToSave.SetLabel(activeStudyNameController.NameOfCurrentStudy);
            studyToSave.SetID(CanvasCL.Instance.CurrentStudyID);
            // The fallback reads MainStudyRepository.StudyById, which expects the study to be
            // there when no DLC is picked.
            string dlc = chosenDLC.Item1
                ? chosenDLC.Item2
                : MainStudyRepository.Instance.StudyById(CanvasCL.Instance.CurrentStudyID).dlc;
            MainStudyRepository.Instance.UpdateStudyAndSendToEditor(studyToSave, dlc, UpdateInfoInSaveWindow);
        }

        /// <summary>
        /// A DLC must be picked first, otherwise a red message is shown and nothing is sent. The
        /// helpers are started without being awaited, so this returns before the upload is
        /// requested.
        /// </summary>
        public void SendStudyToEditor()
        {
            if (!chosenDLC.Item1 || string.IsNullOrEmpty(chosenDLC.Item2)){
                LoadingProgress.instance.RedProgramMessageShow(SHOULD_CHOOSE_DLC_LABEL, null, 1.5f, true);
                Debug.LogError("Tried to send a study to editor but no dlc selected");
                return;
            }
            
            if (!CanvasCL.Instance.IsStudyAvailable)
            {
                Debug.Log("Going to send a new study to editor");
                SaveNewStudyAndSendToEditor();
            }
            else
            {
                Debug.Log("Going to update a study and send it to editor");
                UpdateStudyAndSendToEditor();
            }
        }

        public void OnSendStudyToModeratorPressed()
        {
            UpdateAndSendStudyToModerator();
        }

        /// <summary>
        /// Passes true to UpdateStudyAsEditor, unlike UpdatePaidStudyAsEditor; successCallback may
        /// be null.
        /// </summary>
        public async Task UpdateAndSendStudyToModerator(Action successCallback = null)
        {
            Study studyToSave = await CanvasCL.Instance.GetStudyToSave();
            studyToSave.SetLabel(activeStudyNameController.NameOfCurrentStudy);
            studyToSave.SetID(CanvasCL.Instance.CurrentStudyID);
            MainStudyRepository.Instance.UpdateStudyAsEditor(studyToSave, true, successCallback);
        }

        /// <summary>
        /// Reads the study from TemporaryStudyRepository by the current id. A personal study or a
        /// draft gets the publish button, and a study that is neither gets unpublish. The flags are
        /// stored in moderatedStudyState for the request builders.
        /// </summary>
        void InitModeratorSection()
        {
            long id = CanvasCL.Instance.CurrentStudyID;
            
            StudyResponseData studyData = TemporaryStudyRepository.Instance.StudyById(id);
            bool isPersonal = studyData.personal;
            bool isDraft = CanvasCL.Mode.GetIntention() == ModeIntention.Edit_DraftModeration;
            moderatedStudyState = (isPersonal, isDraft);

            if (isPersonal)
            {
                publishButton.gameObject.SetActive(true);
                unpublishButton.gameObject.SetActive(false);

            }
            else if (isDraft)
            {
                publishButton.gameObject.SetActive(true);
                unpublishButton.gameObject.SetActive(false);
            }
            else
            {
                publishButton.gameObject.SetActive(false);
                unpublishButton.gameObject.SetActive(true);
            }

            publishButtonLabel.text = LanguageControl.languagecontrol.GetbyIndex(PUBLISH_BUTTON_LABEL) + HASHTAG_FOR_STUDY + id;
            rejectButtonLabel.text = LanguageControl.languagecontrol.GetbyIndex(REJECT_BUTTON_LABEL) + HASHTAG_FOR_STUDY + id;

            string review;
            // The review text comes from the draft version in draft moderation and from the
            // published content otherwise.
            if (isDraft)
            {
                review = studyData.GetStudyWithDraftPriority(true).Review.review;
            }
            else
            {
                review = studyData.GetStudyWithContentPriority(true).Review.review;
            }
            reviewInputField.text = review;

            currentDlcLabelModerator.text = GetStudyDLC(id);
        }

        /// <summary>
        /// The publish button stays interactable only while both the forbidden and the trash
        /// toggles are off; each handler checks the other toggle's current state.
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
        /// Sends the review and reject flags while keeping the personal flag as loaded, with
        /// draftToContent set to false.
        /// </summary>
        public void AddCommentToStudy()
        {
            if (!CanvasCL.Instance.IsStudyAvailable)
            {
                Debug.LogError("Study is not available");
                return;
            }
            NCLPublishRequest request = GetPublishRequest(moderatedStudyState.personal, false);
            MainStudyRepository.Instance.PublishOrRejectStudy(request, UpdateInfoInSaveWindow);
        }

        public void PublishStudy()
        {
            if (!CanvasCL.Instance.IsStudyAvailable)
            {
                Debug.LogError("Can't publish study without specified id");
                return;
            }
            // Mirrors the toggle handlers, so a publish cannot go through with either rejective
            // flag set even if the button was reached.
            if (forbiddenToggle.isOn || trashToggle.isOn)
            {
                Debug.LogError("Can't publish with rejective flags");
                return;
            }
            // Publishing always clears personal, and it carries draftToContent only when the
            // window was opened in draft moderation.
            NCLPublishRequest request = GetPublishRequest(false, moderatedStudyState.forDraft);
            MainStudyRepository.Instance.PublishOrRejectStudy(request, () => OnPublishedOrUnpublished(request));
        }

        public void RejectStudy()
        {
            if (!CanvasCL.Instance.IsStudyAvailable)
            {
                Debug.LogError("Can't reject study without specified id");
                return;
            }
            // Rejecting marks the study personal, with draftToContent set to false.
            NCLPublishRequest request = GetPublishRequest(true, false);
            MainStudyRepository.Instance.PublishOrRejectStudy(request, () => OnPublishedOrUnpublished(request));
        }

        /// <summary>
        /// Copies the new personal flag into the cached TemporaryStudyRepository entry, so the
        /// refreshed moderator section shows the matching publish or unpublish button.
        /// </summary>
        void OnPublishedOrUnpublished(NCLPublishRequest request)
        {
            TemporaryStudyRepository.Instance.StudyById(request.id).personal = request.personal;
            UpdateInfoInSaveWindow();
        }

        /// <summary>
        /// Builds the request from the current id, the review field text and both toggles. The DLC
        /// set holds exactly one entry, which is "" when GetStudyDLC finds none.
        /// </summary>
        NCLPublishRequest GetPublishRequest(bool personal, bool draftToContent)
        {
            long id = CanvasCL.Instance.CurrentStudyID;
            string review = reviewInputField.text;
            RejectReason reason = new RejectReason(review, forbiddenToggle.isOn, trashToggle.isOn);
            string dlc = GetStudyDLC(id);
            return new NCLPublishRequest(id, personal, draftToContent, reason, new HashSet<string>{dlc});
        }

        /// <summary>
        /// When authorized, the author's studies are fetched again before reopening, so
        /// ShowInfoForWriter reads fresh MainStudyRepository data; otherwise the window simply
        /// reopens.
        /// </summary>
        void UpdateInfoInSaveWindow()
        {
            if (Authorization.AuthorizationController.Instance.IsAuthorized)
                MainStudyRepository.Instance.GetAllStudiesByMyAuthor((s) =>
                {
                    OnWindowOpened();
                });
            else
                OnWindowOpened();
        }

        /// <summary>
        /// Refreshes only an open window; a closed one is filled on its next open.
        /// </summary>
        public void OnStudyUpdated()
        {
            if (IsWindowOpened())
            {
                OnWindowOpened();
            }
        }

        bool IsWindowOpened()
        {
            return content.activeSelf;
        }

        /// <summary>
        /// Looks in TemporaryStudyRepository first, then in ClDlcRepositoryContainer, and falls
        /// back to "".
        /// </summary>
        string GetStudyDLC(long id)
        {
            if (TemporaryStudyRepository.Instance.ContainsStudy(id))
            {
                return TemporaryStudyRepository.Instance.StudyById(id).dlc;
            }
            var (found, dlc) = ClDlcRepositoryContainer.Instance.TryFindStudy(id);
            if (found)
            {
                return dlc;
            }

            return "";
        }

        void SendEvent(UserEventType.EventType eventType, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }
        
        /// <summary>
        /// Strategy chosen by InitRole; callers can either await the returned task or pass a
        /// callback.
        /// </summary>
        interface IRole
        {
            void Init();
            Task SaveNewStudy(Action callback = null);
            Task UpdateStudy(Action callback = null);
        }

        /// <summary>
        /// Plain users always take the free save and update paths.
        /// </summary>
        class UserRole : IRole
        {
            SaveStudyController saveStudyController;

            public UserRole(SaveStudyController saveStudyController)
            {
                this.saveStudyController = saveStudyController;
            }

            public void Init()
            {
            }

            public async Task SaveNewStudy(Action callback)
            {
                await saveStudyController.SaveNewFreeStudy(callback);
            }

            public async Task UpdateStudy(Action callback)
            {
                await saveStudyController.UpdateFreeStudy(callback);
            }
        }

        class WriterRole : IRole
        {
            SaveStudyController saveStudyController;

            public WriterRole(SaveStudyController saveStudyController)
            {
                this.saveStudyController = saveStudyController;
            }

            /// <summary>
            /// Loads the cl_school DLC names and puts "" at index 0 so the first dropdown option
            /// means no DLC, which keeps dropdown indices aligned with clDLCs.
            /// </summary>
            public void Init()
            {
                saveStudyController.clDLCs = DLCsRepository.Instance
                    .GetDlcsForProducts(new[] { StatisticsProduct.cl_school })[StatisticsProduct.cl_school];
                saveStudyController.clDLCs.Insert(0, "");
                saveStudyController.addDlcDropdown.ClearOptions();
                saveStudyController.addDlcDropdown.AddOptions(saveStudyController.clDLCs);
            }

            public async Task SaveNewStudy(Action callback)
            {
                if (saveStudyController.chosenDLC.Item1)
                {
                    await saveStudyController.SaveNewPaidStudy(callback);
                }
                else
                {
                    await saveStudyController.SaveNewFreeStudy(callback);
                }
            }

            public async Task UpdateStudy(Action callback)
            {
                // The study counts as paid when a DLC was picked now, when MainStudyRepository
                // holds it with a non-empty dlc, or when a DLC repository contains it, checked in
                // that order.
                bool hasDlc = saveStudyController.chosenDLC.Item1
                              || (MainStudyRepository.Instance.ContainsStudy(CanvasCL.Instance.CurrentStudyID)
                                  && !string.IsNullOrEmpty(MainStudyRepository.Instance
                                      .StudyById(CanvasCL.Instance.CurrentStudyID).dlc))
                              || ClDlcRepositoryContainer.Instance.TryFindStudy(CanvasCL.Instance.CurrentStudyID).Item1;
                
                if (hasDlc)
                {
                    saveStudyController.UpdatePaidStudy(callback);
                }
                else
                {
                    await saveStudyController.UpdateFreeStudy(callback);
                }
            }
        }
        
        /// <summary>
        /// Editors can only update an existing study; Init fills the DLC list and dropdown the same
        /// way WriterRole does.
        /// </summary>
        class EditorRole : IRole
        {
            SaveStudyController saveStudyController;

            public EditorRole(SaveStudyController saveStudyController)
            {
                this.saveStudyController = saveStudyController;
            }

            public void Init()
            {
                saveStudyController.clDLCs = DLCsRepository.Instance
                    .GetDlcsForProducts(new[] { StatisticsProduct.cl_school })[StatisticsProduct.cl_school];
                saveStudyController.clDLCs.Insert(0, "");
                saveStudyController.addDlcDropdown.ClearOptions();
                saveStudyController.addDlcDropdown.AddOptions(saveStudyController.clDLCs);
            }

            public Task SaveNewStudy(Action callback)
            {
                // The exception is thrown when the method is called, not through the returned
                // task.
                throw new Exception("Can't create new studies while editing another study");
            }

            public async Task UpdateStudy(Action callback)
            {
                saveStudyController.UpdatePaidStudyAsEditor(callback);
            }
        }

        /// <summary>
        /// Decorator that passes every call to the wrapped creator role; InitRole always supplies
        /// one, a UserRole when no other role was picked.
        /// </summary>
        class ModeratorRole : IRole
        {
            IRole baseCreatorRole;
            
            public ModeratorRole(IRole baseCreatorRole)
            {
                this.baseCreatorRole = baseCreatorRole;
            }

            public void Init()
            {
                baseCreatorRole?.Init();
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
    }
}
