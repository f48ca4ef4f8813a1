/*
 * Base for widgets on a cell-grid canvas. Blocks get sequential IDs from a static counter shared
 * by all blocks, and each block keeps a map from attachment IDs to file IDs. Content is saved to
 * BlockData and restored through overridable hooks. Editor-only objects, components and the
 * toolbar are switched by canvas mode and by activation. Creation takes a fresh ID and empty
 * attachments, while load takes location, data and attachments from BlockData. After
 * AfterWidgetAdded, destroy, move and resize notifications go to the parent cell field. The shift
 * methods turn cell-step changes into pixel offsets and report them to that field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Scripts.CL.UI;
using CL.UI;
using CL.UI.BlockToolbar;
using CL.UI.CanvasContent;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public abstract class Block : CanvasWidget, IWidget, IScaling
    {
        /// <summary>
        /// Each event starts with an empty handler, so it can be invoked without a null check even
        /// when nothing has subscribed.
        /// </summary>
        public event Action<Block> DestroyedManually = _ => { };
        
        public event Action DestroyedByUnity = () => { };

        /// <summary>
        /// A plain delegate rather than an event: AfterWidgetAdded replaces it with the cell
        /// field's handler. Until then OnMoved returns false.
        /// </summary>
        private Func<Vector2Int, Block, bool> Moved = (_, __) => false;

        public event Action<Block, Vector2Int, Vector2Int> ResizedInSteps = (_, __, ___) => { };

        private Button destroyButtonFromToolsTab;
        private Button expandButtonFromToolsTab;

        [SerializeField] protected ActivationHandler blockActivationHandler;
        [SerializeField] protected List<GameObject> onlyEditorObjects;

        [SerializeField] private Image highlightImage;
        [SerializeField] private ToolbarActivator toolbarActivator;
        
        /// <summary>
        /// -1 marks a block that has no ID yet. Only the creation paths and SetID change it.
        /// </summary>
        private int id = -1;

        /// <summary>
        /// Shared by all blocks. With nextID 5, the next block gets 5 and the counter moves to 6.
        /// </summary>
        private static int nextID;
        
        private Dictionary<int, string> attachments;

        private Color32 normalColorOfHighlightImage;

        private Color32 highlightColor = new Color32(255, 75, 75, 150);
        protected const string FAILED_TO_LOAD_MEASUREMENT_LABEL = "newcl_label_1468";
        private const string EVENT_LOCATION = "Block";

        private Coroutine highlightCoroutine;
        private const float HIGHLIGHT_CHANGE_DURATION = 0.15f;
        private const float HIGHLIGHT_HOLD_DURATION = 0.1f;

        private bool alreadyDestroyed;

        private WidgetResizerManager resizerManager;

        public abstract string GetBlockType();

        protected abstract int MinSizeX { get; }

        protected abstract int MinSizeY { get; }

        public RectTransform GetRectTransform()
        {
            return ownRectTransform;
        }

        public virtual bool CanExpand => true;

        /// <summary>
        /// Caches the highlight colour at startup, so Highlight always has the resting colour to
        /// fade back to.
        /// </summary>
        protected virtual void Awake()
        {
            toolbarActivator.InitByBlock(this);
            
            CacheNormalColorForHighlightImage();
        }

        /// <summary>
        /// Takes a new ID and registers with the current cell field as a non-custom widget.
        /// Attachments are created before ConfigureInnerObjects runs.
        /// </summary>
        public void InitOnCreation(Transform blocksRoot, string templateLabel)
        {
            SetID(GetAndIncrementNextID());
            transform.SetParent(blocksRoot);
            SetTemplateLabel(templateLabel);
            
            CanvasCL.Instance.CurrentCellField.OnWidgetAdded(this, isCustom: false);
            
            attachments = new Dictionary<int, string>();
            ConfigureInnerObjects();
        }

        /// <summary>
        /// Takes no new ID. The location is applied before the block registers with the cell field
        /// as custom, and pupil editing is set before the data is restored.
        /// </summary>
        public async Task InitOnLoad(Transform blocksRoot, string templateLabel, BlockData blockData, long studyID)
        {
            transform.SetParent(blocksRoot);
            SetTemplateLabel(templateLabel);

            SetLocationAndUpdateCanvasContent(blockData.Location);
            CanvasCL.Instance.CurrentCellField.OnWidgetAdded(this, isCustom: true);
            
            if (blockData.IsForPupilEditing)
            {
                SetPupilEditing(true);
            }
            
            await SetMyData(blockData, studyID);
        }

        /// <summary>
        /// Like InitOnCreation, but the block gets no parent and is not registered with any cell
        /// field.
        /// </summary>
        public void MinimalInitOnCreation()
        {
            SetID(GetAndIncrementNextID());
            
            attachments = new Dictionary<int, string>();
            ConfigureInnerObjects();
        }

        private void SetAttachments(Dictionary<int, string> attachments)
        {
            this.attachments = attachments;
        }

        public void Highlight()
        {
            // Keeps only the latest coroutine, so ManualOnDestroy can stop it.
            highlightCoroutine = StartCoroutine(HighlightingBlock());
        }

        /// <summary>
        /// Fades to the highlight colour over 0.15 s, holds it for 0.1 s, then fades back over 0.15
        /// s. At 60 fps each fade takes about 9 frames. Color.Lerp clamps t when the last frame
        /// overshoots past 1.
        /// </summary>
        private IEnumerator HighlightingBlock()
        {
            float timePassed = 0;
            while (timePassed < HIGHLIGHT_CHANGE_DURATION)
            {
                timePassed += Time.deltaTime;
                highlightImage.color = Color.Lerp(normalColorOfHighlightImage, highlightColor,
                    timePassed / HIGHLIGHT_CHANGE_DURATION);
                yield return null;
            }

            yield return new WaitForSeconds(HIGHLIGHT_HOLD_DURATION);

            timePassed = 0;
            while (timePassed < HIGHLIGHT_CHANGE_DURATION)
            {
                timePassed += Time.deltaTime;
                highlightImage.color = Color.Lerp(highlightColor, normalColorOfHighlightImage,
                    timePassed / HIGHLIGHT_CHANGE_DURATION);
                yield return null;
            }

            highlightImage.color = normalColorOfHighlightImage;
        }

        private void CacheNormalColorForHighlightImage()
        {
            normalColorOfHighlightImage = highlightImage.color;
        }

        public void DisableEditModeObjectsOnActivation()
        {
            SetObjectStatesOnActivation(false);
            SwitchAllModesObjectsOnActivation(false);
        }

        /// <summary>
        /// The toolbar is shown only in edit mode, but the all-modes hook always gets true.
        /// </summary>
        public void SwitchEditModeObjectsOnActivation()
        {
            SetObjectStatesOnActivation(CanvasCL.Mode.Resolve(ModeCheck.IsEdit));
            SwitchAllModesObjectsOnActivation(true);
        }

        protected virtual void SwitchAllModesObjectsOnActivation(bool state)
        {
            
        }

        protected virtual void SetObjectStatesOnActivation(bool show)
        {
            if (show)
            {
                toolbarActivator.ActivateToolbar();
            }
            else
            {
                toolbarActivator.DeactivateToolbar();
            }

            moverImageUpdater.UpdateButtonState(show);
        }

        public virtual void UpdateBlockChoosableState(bool state)
        {
            if (state)
            {
                SetBlockToChoosableState();
            }
            else
            {
                SetBlockToUnchoosableState();
            }
        }

        public bool IsBlockInChoosableState()
        {
            return !blockActivationHandler.GetStateOfHandler();
        }
        
        protected virtual void SetBlockToChoosableState()
        {
            blockActivationHandler.SetStateToHandler(true);
        }
        
        public void SetBlockToUnchoosableState()
        {
            blockActivationHandler.SetStateToHandler(false);
        }

        /// <summary>
        /// Removing old listeners first means these buttons, which are passed in from the tools
        /// tab, call only this block. When CanExpand is false, the expand button keeps its
        /// listeners and is only made non-interactable.
        /// </summary>
        public void InitDestroyAndExpandButton(Button destroyButton, Button expandButton)
        {
            destroyButtonFromToolsTab = destroyButton;
            destroyButtonFromToolsTab.onClick.RemoveAllListeners();
            destroyButtonFromToolsTab.onClick.AddListener(DestroyByButton);
            if (CanExpand)
            {
                expandButtonFromToolsTab = expandButton;
                expandButtonFromToolsTab.onClick.RemoveAllListeners();
                expandButtonFromToolsTab.onClick.AddListener(Expand);
            }

            expandButton.interactable = CanExpand;
        }

        public void DestroyByButton()
        {   
            SendEvent(UserEventType.EventType.RemoveBlock, EVENT_LOCATION,
                $"Removed block {this} with label {TemplateLabel}");
            RemoveBlockByButtonCommand.Execute(this);
        }

        public int GetID()
        {
            return id;
        }

        public void SetID(int id)
        {
            this.id = id;
        }

        /// <summary>
        /// Post-increment: returns the current value, then adds one.
        /// </summary>
        public static int GetAndIncrementNextID()
        {
            return nextID++;
        }

        public static void ResetNextID()
        {
            nextID = 0;
        }

        public static void SetNextID(int newNextID)
        {
            Debug.Log($"Setting new next ID for blocks: {newNextID}");
            nextID = newNextID;
        }

        public async Task<BlockData> GetBlockDataAsync()
        {
            // Saved data leaves out measurements; GetMyProgressDataAsync asks for them.
            var data = new BlockData(
                await GetMyDataAsync(needMeasurements: false),
                GetBlockType(),
                location,
                GetID(),
                attachments
            );
            data.SetShowInReportAttribute(showInReport);
            return data;
        }

        protected virtual async Task<List<string>> GetMyDataAsync(bool needMeasurements)
        {
            return new List<string>();
        }

        public virtual async Task<BlockReportData> GetBlockDataForReport()
        {
            return new BlockReportData(new BlockData(
                new List<string>(),
                GetBlockType(),
                location,
                GetID(),
                attachments
            ));
        }

        public virtual async Task<List<string>> GetMyProgressDataAsync()
        {
            return await GetMyDataAsync(needMeasurements: true);
        }

        public virtual bool IsSavingToProgress()
        {
            return false;
        }

        /// <summary>
        /// Attachments are replaced even when the data list is empty and the list overload returns
        /// early.
        /// </summary>
        public async Task SetMyData(BlockData blockData, long studyID)
        { 
            await SetMyData(blockData.Data, studyID);
            SetAttachments(blockData.GetAttachments());
        }

        public async Task SetMyData(List<string> data, long studyID)
        {
            // Empty data skips the study lookup, the subclass hook and ConfigureInnerObjects.
            if (data.Count == 0) return;
            var studyDlcResult = ClDlcRepositoryContainer.Instance.TryFindStudy(studyID);
            // Item2 of the study lookup is passed to the subclass hook as its string argument.
            await SetMyDataToBlock(data, studyDlcResult.Item2, studyID);
            ConfigureInnerObjects();
        }

        protected virtual Task SetMyDataToBlock(List<string> data, string dlc, long studyID)
        {
            return Task.CompletedTask;
        }

        public void DestroyBlock()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// If ManualOnDestroy has not run yet, it runs here with the event enabled, so the cell
        /// field still hears of the removal. DestroyedByUnity fires on every destroy.
        /// </summary>
        protected void OnDestroy()
        {
            if (!alreadyDestroyed)
            {
                ManualOnDestroy(true);
            }
            DestroyedByUnity();
        }

        public virtual void ManualOnDestroy(bool triggerEvent)
        {
            // Set first so that a later OnDestroy does not repeat this work or raise
            // DestroyedManually again.
            alreadyDestroyed = true;
            if (highlightCoroutine != null)
            {
                StopCoroutine(highlightCoroutine);
            }

            if (triggerEvent)
            {
                DestroyedManually(this);
            }
        }

        /// <summary>
        /// The location is applied before the cell field handlers are attached. Moved is
        /// overwritten, while the two events are added to.
        /// </summary>
        public virtual void AfterWidgetAdded(Vector2Int position, Vector2Int size)
        {
            SetLocationAndUpdateCanvasContent(new LocationOnCanvas(size, position));
            DestroyedManually += ParentCellField.OnWidgetDestroyedManually;
            Moved = ParentCellField.OnWidgetMovedByUserAction;
            ResizedInSteps += ParentCellField.OnWidgetResized;
            ParentCellField.AfterWidgetAdded(this);
        }

        public void OnRemovedFromStudyField()
        {
            CanvasContentController.Instance.UpdateView();
        }

        public virtual void ConfigureInnerObjects()
        {
            SwitchToolbarHandlerByMode();
            SetObjectStatesByMode();
        }

        protected virtual void SwitchToolbarHandlerByMode()
        {
            // The block stays choosable in edit mode, or when pupil editing is on for it.
            bool showThisBlock = CanvasCL.Mode.ResolveBool(ModeCheckBool.EditOr, pupilEditing);
            UpdateBlockChoosableState(showThisBlock);
        }

        private void SetObjectStatesByMode()
        {
            SwitchOnlyEditorObjects(CanvasCL.Mode.Resolve(ModeCheck.IsEdit));
            SwitchOnlyEditorComponents(CanvasCL.Mode.ResolveBool(ModeCheckBool.EditOr, pupilEditing));
            SwitchUniqueObjectsByMode();
        }

        protected void SwitchOnlyEditorObjects(bool state)
        {
            foreach (GameObject go in onlyEditorObjects)
            {
                go.SetActive(state);
            }
        }

        private void SwitchOnlyEditorComponents(bool state)
        {
            foreach (MonoBehaviour monoBehavior in onlyEditorComponents)
            {
                monoBehavior.enabled = state;
            }
        }

        protected virtual void SwitchUniqueObjectsByMode()
        {
        }

        public virtual void PrepareToShowAsCopyOfBlock()
        {
            SetBlockToUnchoosableState();
            SwitchOnlyEditorObjects(false);
        }

        protected Dictionary<int, string> GetAttachments()
        {
            return attachments;
        }

        public int AddAttachment(string fileID)
        {
            // A new ID is the largest existing key plus one. For example, keys {0, 2} give 3, and
            // an empty map gives 0.
            int attachmentID = attachments.Count == 0 ? 0 : attachments.Keys.Max() + 1;
            attachments[attachmentID] = fileID;
            return attachmentID;
        }

        /// <summary>
        /// An unknown ID throws instead of being ignored.
        /// </summary>
        protected void RemoveAttachment(int attachmentID)
        {
            if (attachments.ContainsKey(attachmentID))
            {
                attachments.Remove(attachmentID);
            }
            else
            {
                throw new KeyNotFoundException($"There is no attachment with ID {attachmentID}");
            }
        }

        protected string GetAttachment(int attachmentID)
        {
            if (attachments.TryGetValue(attachmentID, out var result))
            {
                return result;
            }
            throw new KeyNotFoundException($"There is no attachment with id: {attachmentID}");
        }

        public bool OnMoved(Vector2Int shiftInSteps)
        {
            return Moved(shiftInSteps, this);
        }

        public virtual void ConfigureAsBlockTooltip()
        {
            SwitchOnlyEditorComponents(true);
        }

        public void Expand()
        {   
            SendEvent(UserEventType.EventType.ExpandBlock, EVENT_LOCATION, "Expand block");
            var newLocation = BlockExpander.CalculateExpansion(this);
            // Returns before touching the resizer when no larger free area exists.
            if (newLocation.Equals(location))
            {
                Debug.Log("Tried to expand block. No changes will be made.");
                return;
            }

            // The new location is applied and pushed to the cell field only inside the resizer's
            // callback.
            resizerManager.ExpandBlock(() =>
            {
                SetLocation(newLocation);
                CanvasCL.Instance.CurrentCellField.ApplyBlockLocation(this);
                toolbarActivator.TryUpdateToolbarPosition();
            });
        }

        protected void SendEvent(UserEventType.EventType eventType, string location, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, location, new EventDetails(details));
        }

        public virtual Vector2 GetMinimalSize()
        {
            // The minimum size in cells comes back from the cell field and is then scaled by the
            // current canvas ratio.
            return ParentCellField.GetMinimalSize(MinSizeX, MinSizeY) * CanvasCL.Instance.CurrentScaleRatio;
        }

        public void OnResizedInSteps(Vector2Int positionChange, Vector2Int sizeChange)
        {
            ResizedInSteps(this, positionChange, sizeChange);
        }

        public RectTransform WidgetRect => ownRectTransform;

        public CellField GetParentCellField()
        {
            return ParentCellField;
        }

        public LocationOnCanvas GetLocation()
        {
            return Location;
        }

        public void SetResizerManager(WidgetResizerManager resizerManager)
        {
            this.resizerManager = resizerManager;
        }

        public WidgetResizerManager GetResizerManager()
        {
            return resizerManager;
        }

        public virtual void OnScalingStarted()
        {
            toolbarActivator.TryHide();
        }

        public virtual void OnScalingEnded()
        {
            toolbarActivator.TryShowAndUpdateToolbarPosition();
        }

        public virtual void OnMovedToOrFromBlockDisplay()
        {
            toolbarActivator.TryHide();
        }

        public virtual void OnReturnedFromBlockDisplay()
        {
            toolbarActivator.TryShowAndUpdateToolbarPosition();
        }

        protected bool CheckIsWidgetWidthInBoundsIfExpand(Vector2Int canvasSteps)
        {
            // Example: PosX 3, Width 4 and 2 extra steps give 9, which fits a field 10 cells wide.
            return Location.PosX + Location.Width + canvasSteps.x <= ParentCellField.Width;
        }
        
        /// <summary>
        /// Moves the block so its right edge sits on rightBorder. With rightBorder 8 and Width 3,
        /// newPosX is 5. Fails when the width is larger than the border, or when the rectangle is
        /// occupied.
        /// </summary>
        public bool TryShiftToTheLeft(int rightBorder)
        {
            if (location.Width > rightBorder) return false;
            var newPosX = rightBorder - location.Width;
            if (ParentCellField.CanFitInRect(location.PosY, newPosX, location.Size))
            {
                ShiftBy(new Vector2Int(newPosX - location.PosX, 0));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Puts the left edge on leftBorder. Fails when fewer than Width cells remain to the
        /// field's right edge, or when the rectangle is occupied.
        /// </summary>
        public bool TryShiftToTheRight(int leftBorder)
        {
            if (ParentCellField.Width - leftBorder < location.Width) return false;
            var newPosX = leftBorder;
            if (ParentCellField.CanFitInRect(location.PosY, newPosX, location.Size))
            {
                ShiftBy(new Vector2Int(newPosX - location.PosX, 0));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Puts the bottom edge on lowerBorder. For example, lowerBorder 6 and Height 2 give PosY
        /// 4.
        /// </summary>
        public bool TryShiftUp(int lowerBorder)
        {
            if (location.Height > lowerBorder) return false;
            var newPosY = lowerBorder - location.Height;
            if (ParentCellField.CanFitInRect(newPosY, location.PosX, location.Size))
            {
                ShiftBy(new Vector2Int(0, newPosY - location.PosY));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves the top to upperBorder, for example PosY 2 to 6, a shift of 4. The field first
        /// grows to fit the new bottom, and instead of checking for free space, the move pushes
        /// other widgets aside.
        /// </summary>
        public bool ShiftDown(int upperBorder)
        {
            var shiftY = upperBorder - location.PosY;
            ParentCellField.BecomeHigherIfNeeded(location.GetBottomPoint() + shiftY);
            return ShiftDownAndPushOthers(shiftY);
        }

        private bool ShiftDownAndPushOthers(int shiftY)
        {
            Vector2 offsetToShift =
                ParentCellField.CellsToPixels(new Vector2Int(0, shiftY), CellField.ToPixelConversionType.BlockShift);
            AddOffset(new Vector2(0, offsetToShift.y));
            WidgetMovementParams movementParams = WidgetMovementParams.CreateForShiftAndPush();
            // The vertical step goes to the cell field with its sign flipped, the same convention
            // ShiftBy uses, while the pixel offset uses the converted value as is.
            return ParentCellField.OnWidgetMoved(this, new Vector2Int(0, -shiftY), movementParams);
        }

        private bool ShiftBy(Vector2Int shift)
        {
            return ShiftBy(shift.x, shift.y);
        }

        private bool ShiftBy(int shiftX, int shiftY)
        {
            Vector2 offsetToShift =
                ParentCellField.CellsToPixels(new Vector2Int(shiftX, shiftY), CellField.ToPixelConversionType.BlockShift);
            AddOffset(offsetToShift);
            WidgetMovementParams movementParams = WidgetMovementParams.CreateWithSafePosition();
            return ParentCellField.OnWidgetMoved(this, new Vector2Int(shiftX, -shiftY), movementParams);
        }

        public bool TryShiftToPosition(Vector2Int newPosition)
        {
            // The && means ShiftBy runs only after the target rectangle is known to fit.
            return ParentCellField.CanFitInRect(newPosition.y, newPosition.x, location.Size) && 
                   ShiftBy(newPosition - location.Position);
        }
    }
}
