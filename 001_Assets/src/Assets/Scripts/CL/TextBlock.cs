/*
 * Text block that saves and restores its input field as tagged strings of the form tag:content,
 * and keeps a map of links embedded in its text. All link keys share one integer map: a text
 * tooltip is stored under its own ID, a block link under 50000 + ID and a document link under
 * 100000 + ID, so lookups try each range in turn. Loading chooses the tagged or the older
 * positional format by whether a pupil_editing: entry exists, then parses links from the same
 * list. Pupil mode decides whether text goes to saved block data or to progress data.
 */
using CL.Blocks.CustomTable;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
	public class TextBlock : BlockWithShowInReportSwitching, ISwitchablePupilMode
	{
		[SerializeField] protected InputFieldHolder inputFieldHolder;
		[SerializeField] private UI.TextInputFieldClicker textInputFieldClicker;
		[SerializeField] private WatermarksSwitcher watermarksSwitcher;
		
		[SerializeField] private BufferTagRemover bufferTagRemover;

		/// <summary>
		/// Starts as a no-op so activation switching can invoke it before InitAction is called.
		/// </summary>
		private Action<bool> OnTextBlockChosen = active => { };

		private const string USE_HINT = "use_hint";

		private const string LINK_TAG = "LINK_IN_TEXT";

		private const string LAST_ID_LINK_TAG = "LAST_ID_LINK";
		private const char TAG_DELIMITER = ':';

		private const string TEXT_CONTENT = "text_content";
		private const string PLACEHOLDER_CONTENT = "placeholder_content";
		private const string HORIZONTAL_ALIGN = "horizontal_alignment";
		private const string VERTICAL_ALIGN = "vertical_alignment";

		private const string EVENT_LOCATION = "TextBlock";
		/// <summary>
		/// With link ID 3, a block link is key 50003 and a document link 100003; IDs must stay
		/// below 50000 for the ranges not to overlap.
		/// </summary>
		private const int LINK_TO_BLOCK_MIN_ID = 50000;
		private const int LINK_TO_DOCUMENT_MIN_ID = 100000;

		private Dictionary<int, string> links = new Dictionary<int, string>();
		/// <summary>
		/// -1 means no link exists yet; GetNextLinkID pre-increments, so the first ID is 0.
		/// </summary>
		private int lastLinkID = -1;

		public override string GetBlockType()
		{
			return "text";
		}

		#region Init and set data 
		public void InitTextEditor(TextEditor textEditor)
		{
			textInputFieldClicker.Init(textEditor);
		}
		public void InitAction(Action<bool> OnTextBlockChosen)
		{
			this.OnTextBlockChosen = OnTextBlockChosen;
		}

		public void InitPupilModeButtonEntityAction(Button blockModeSwitcherButton)
		{
			blockModeSwitcherButton.onClick.AddListener(SetPupilMode);
		}
		public void SetPupilMode()
        {
			// The event text shows the new value, computed before the flip below.
			SendEvent(UserEventType.EventType.ChangePupilMode, EVENT_LOCATION, $"Change pupil mode to {!pupilEditing}");
			SetPupilEditing(!pupilEditing);
			ChangeShowModeView(pupilEditing);
			ConfigureInputFieldHolder(pupilEditing);
			watermarksSwitcher.SetPupilModeWatermark(pupilEditing);
		}

		public void PrepareInputFieldHolder()
        {
			if (CanvasCL.Mode.ResolveBool(ModeCheckBool.EditIs, pupilEditing))
            {
				inputFieldHolder.PrepareToPupilMode();
			}
        }

		private void ConfigureInputFieldHolder(bool pupilEditing)
		{
			inputFieldHolder.SetInputTextParameters(pupilEditing);
			inputFieldHolder.ConfigurePlaceholder(pupilEditing);
		}
        #endregion

        #region get/set data
        public InputFieldHolder GetInputFieldHolder()
        {
			return inputFieldHolder;
		
		}

		public void OnEditButtonPressed()
		{
			inputFieldHolder.Select();
			inputFieldHolder.ActivateInputField();
		}

		#region Mode switching
		protected override void SwitchToolbarHandlerByMode()
		{

		}
		protected override void SwitchAllModesObjectsOnActivation(bool state)
		{
			// Clipboard tag removal runs only while this block is active.
			bufferTagRemover.enabled = state;
			OnTextBlockChosen.Invoke(state);
		}
		protected override void SwitchUniqueObjectsByMode()
		{ 
			bool togleState = CanvasCL.Mode.Resolve(ModeCheck.IsEdit) || CanvasCL.Mode.ResolveBool(ModeCheckBool.NotReportAnd, pupilEditing);
			inputFieldHolder.UpdateInteractableState(togleState);

		}
		#endregion
		protected override async Task<List<string>> GetMyDataAsync(bool needMeasurements)
		{
			List<string> data = new List<string>();

			AddPupilEditingToData(data);
			// A pupil-editable block saves no text here; its text is written to progress data
			// instead.
			if (!pupilEditing)
			{
				AddTextToData(data);
			}

			if (!inputFieldHolder.IsPlaceHolderEmpty())
			{
				AddPlaceholderToData(data);
			}
			
			data.AddRange(GetLinksForSaving());
			// Adds nothing while lastLinkID is -1, so blocks that never had links get no entry.
			TrySaveLastLinkID(data);
			AddHorizontalAlignToData(data);
			AddVerticalAlignToData(data);
			return data;
		}

        public override async Task<BlockReportData> GetBlockDataForReport()
        {
			List<string> data = new List<string>();
			AddPupilEditingToData(data);
			// Report data always includes the text, whatever the pupil mode, but leaves out links.
			AddTextToData(data);
			if (!inputFieldHolder.IsPlaceHolderEmpty())
			{
				AddPlaceholderToData(data);
			}
			AddHorizontalAlignToData(data);
			AddVerticalAlignToData(data);
			return new BlockReportData(new BlockData(data, GetBlockType(), location, GetID(), GetAttachments()));
		}

        public override async Task<List<string>> GetMyProgressDataAsync()
		{
			List<string> data = new List<string>();
			// Only pupil-editable blocks write progress; the others return an empty list.
			if (!pupilEditing)
			{
				return data;
			}
			AddTextToData(data);
			if (!inputFieldHolder.IsPlaceHolderEmpty())
			{
				AddPlaceholderToData(data);
			}
			AddPupilEditingToData(data);
			AddHorizontalAlignToData(data);
			AddVerticalAlignToData(data);

			return data;
		}

		private void AddPupilEditingToData(List<string> data)
        {
			AddToData(data, "pupil_editing", pupilEditing.ToString());
		}
		private void AddTextToData(List<string> data)
        {
			AddToData(data, TEXT_CONTENT, inputFieldHolder.GetText());
		}
		private void AddPlaceholderToData(List<string> data)
        {
			AddToData(data, PLACEHOLDER_CONTENT, inputFieldHolder.GetPlaceholderText());
		}
		private void AddHorizontalAlignToData(List<string> data)
        {
			AddToData(data, HORIZONTAL_ALIGN, inputFieldHolder.GetHorizontalAlignment().ToString());
		}
		private void AddVerticalAlignToData(List<string> data)
        {
			AddToData(data, VERTICAL_ALIGN, inputFieldHolder.GetVerticalAlignment().ToString());
		}

		private void AddToData(List<string> data, string tag, string content)
        {
			data.Add($"{tag}{TAG_DELIMITER}{content}");
		}

		public override bool IsSavingToProgress()
		{
			return pupilEditing && inputFieldHolder.GetTextLength() != 0;
		}

		protected override Task SetMyDataToBlock(List<string> data, string dlc, long studyID)
		{	
			// The tagged format always has a pupil_editing: entry; without one, the older
			// positional layout is assumed.
			if (data.Any(entry => entry.StartsWith($"{"pupil_editing"}{TAG_DELIMITER}")))
            {
				SetMyData(data);
			}
            else
            {
				Debug.LogWarning("Using obsolete TextBlock data parsing");
				SetMyDataObsolete(data);
			}

			// Runs for both formats, so links load from old data as well.
			ParseLinks(data);
			
			return Task.CompletedTask;
		}

		private void SetMyData(List<string> data)
        {
			// Link entries match none of these tags and are left to ParseLinks.
			foreach (string entry in data)
			{
				string content;
				if (TryFindTag(entry, "pupil_editing", out content))
				{
					SetPupilEditing(bool.Parse(content));
				}
				else if (TryFindTag(entry, TEXT_CONTENT, out content))
				{
					inputFieldHolder.SetTextWithoutNotify(content);
				}
				else if (TryFindTag(entry, PLACEHOLDER_CONTENT, out content))
				{
					inputFieldHolder.SetPlaceholderText(content);
				}
				else if (TryFindTag(entry, HORIZONTAL_ALIGN, out content))
				{
					// Parses the enum name written by ToString when saving.
					HorizontalAlignmentOptions horAlign = (HorizontalAlignmentOptions)Enum.Parse(typeof(HorizontalAlignmentOptions), content);
					inputFieldHolder.SetHorizontalAlignment(horAlign);
				}
				else if (TryFindTag(entry, VERTICAL_ALIGN, out content))
				{
					VerticalAlignmentOptions verAlign = (VerticalAlignmentOptions)Enum.Parse(typeof(VerticalAlignmentOptions), content);
					inputFieldHolder.SetVerticalAlignment(verAlign);
				}
			}
		}

        public override void ConfigureInnerObjects()
        {
			ConfigurePupilModeWatermarks();
			base.ConfigureInnerObjects();
		}

		public virtual void ConfigurePupilModeWatermarks()
        {
			if (pupilEditing)
            {
				watermarksSwitcher.SetPupilModeWatermark(pupilEditing);

			}
			// In play mode, a block with a placeholder turns all watermarks off, overriding the
			// pupil-mode watermark set above.
			if (!inputFieldHolder.IsPlaceHolderEmpty() && CanvasCL.Mode.Resolve(ModeCheck.IsPlay))
			{
				watermarksSwitcher.TurnOffWatermarks();
			}
		}

		private bool TryFindTag(string data, string tagToFind, out string content)
        {
			if (data.StartsWith($"{tagToFind}{TAG_DELIMITER}"))
			{
				// Example: entry text_content:a:b with tag text_content gives a:b; only the first
				// colon is cut.
				content = data.Substring(tagToFind.Length + 1);
				return true;
			}
			content = null;
			return false;
        }

		private void SetMyDataObsolete(List<string> data)
        {
			// Old format: flags are bare entries, the text is always at index 0, and the
			// placeholder is at index 1 when use_hint is present.
			pupilEditing = data.Contains("pupil_editing");
			inputFieldHolder.SetTextWithoutNotify(data[0]);
			if (data.Contains(USE_HINT))
			{
				inputFieldHolder.SetPlaceholderText(data[1]);
			}
		}
		#endregion

		protected override int MinSizeX => 7;
		protected override int MinSizeY => 3;
		public override void ConfigureAsBlockTooltip()
        {
			base.ConfigureAsBlockTooltip();
			blockActivationHandler.SetStateToHandler(true);
		}
        #region Scaling
        public override void OnScalingStarted()
		{
			base.OnScalingStarted();
			FixScrollingOnScalingStart();
		}

		public override void OnScalingEnded()
		{
			base.OnScalingEnded();
			FixCaretAfterScaling();
		}

		private void FixScrollingOnScalingStart()
		{
			ScrollText(0);
		}
		private void FixCaretAfterScaling()
		{
			inputFieldHolder.ResetCaretRect();
		}
		private void ScrollText(float position)
		{
			RectTransform textRt = inputFieldHolder.GetTextRect();
			var viewportRt = inputFieldHolder.GetTextViewport();
			// Position 0 puts the text at its top; for 1 it shifts by preferred height minus
			// viewport height. For example, 300 and 100 at position 0.5 give 100.
			textRt.anchoredPosition = new Vector2(textRt.anchoredPosition.x, (inputFieldHolder.GetTextPreferredHeight() - viewportRt.rect.height) * position);
		}

		#endregion Scaling

		public int GetNextLinkID()
        {
			// Each call reserves a new ID even if no link is created with it.
			return ++lastLinkID;
        }
		public void UseLink(string stringID)
		{
            if (int.TryParse(stringID, out int intID))
            {
				// Tooltips are checked first, then block links, then documents; non-numeric IDs
				// are ignored.
				if (links.TryGetValue(intID, out string text))
				{
					LinkManager.Instance.ShowTextTooltip(text);
				}
				else if (links.TryGetValue(LINK_TO_BLOCK_MIN_ID + intID, out string blockID))
				{
					int id = int.Parse(blockID);
					BlockDisplay.Instance.ShowBlockByID(id, BlockDisplay.BlockDisplayType.Link);
				}
				else if (links.TryGetValue(LINK_TO_DOCUMENT_MIN_ID + intID, out string documentIndex))
				{
					// Document links store an attachment index, which GetAttachment turns into a
					// document name.
					string documentName = GetAttachment(int.Parse(documentIndex));
					DocumentViewer.Instance.ShowDocument(documentName);
					Debug.Log("Using link to " + documentName);
				}
			}
		}
		public (LinkManager.LinkType linkType, string data) GetLinkInfo(int linkID)
		{
			if (links.TryGetValue(linkID, out string text))
			{
				return (LinkManager.LinkType.TextTooltip, text);
			}
			else if (links.TryGetValue(linkID + LINK_TO_BLOCK_MIN_ID, out string blockID))
			{
				return (LinkManager.LinkType.BlockTooltip, blockID);
			}
			else if (links.TryGetValue(linkID + LINK_TO_DOCUMENT_MIN_ID, out string documentIndex))
			{
				return (LinkManager.LinkType.DocumentLink, documentIndex);
			}
			else
			{
				// Unlike UseLink, an unknown ID throws here.
				throw new ArgumentException($"Can't resolve link type {linkID}");
			}
		}


		private bool TrySaveLastLinkID(List<string> data)
        {
            if (lastLinkID != -1)
            {
				AddToData(data, LAST_ID_LINK_TAG, lastLinkID.ToString());
				return true;
			}
			return false;
		}
		private void ParseLinks(List<string> data)
		{
			foreach (string entry in data)
			{
				// Matched with StartsWith on the tag and delimiter, so only tagged entries are
				// read as links.
				if (entry.StartsWith($"{LAST_ID_LINK_TAG}{TAG_DELIMITER}"))
				{
					// If the value is not a number, TryParse sets lastLinkID to 0, not -1.
					int.TryParse(entry.Split(TAG_DELIMITER)[1], out lastLinkID);
				}
				else if (entry.StartsWith($"{LINK_TAG}{TAG_DELIMITER}"))
				{
					ParseLink(entry);
				}
			}
		}

		/// <summary>
		/// The id is used as the raw key, so text tooltips live in the unshifted range.
		/// </summary>
		public void SetTooltip(int id, string tooltip)
        {
			links[id] = tooltip;
        }
		public void RemoveTextTooltip(int linkID)
		{
			links.Remove(linkID);
		}
		public void SetLinkToBlock(int linkID, int blockID)
		{
			links[LINK_TO_BLOCK_MIN_ID + linkID] = blockID.ToString();
		}
		public void RemoveLinkToBlock(int linkID)
		{
			links.Remove(LINK_TO_BLOCK_MIN_ID + linkID);
		}
		public void SetLinkToDocument(int linkID, int documentID)
		{
			links[LINK_TO_DOCUMENT_MIN_ID + linkID] = documentID.ToString();
		}
		public void RemoveLinkToDocument(int linkID)
		{
			// The attachment is removed before the link entry; a missing key makes the indexer
			// throw KeyNotFoundException.
			int documentID = int.Parse(links[LINK_TO_DOCUMENT_MIN_ID + linkID]);
			RemoveAttachment(documentID);
			links.Remove(LINK_TO_DOCUMENT_MIN_ID + linkID);

		}
		private List<string> GetLinksForSaving()
		{
			List<string> linksForData = new List<string>();
			foreach (KeyValuePair<int, string> link in links)
			{
				// Keys are written already shifted, e.g. LINK_IN_TEXT:50003:12 for link 3 to block
				// 12, so loading restores the map as it was.
				linksForData.Add($"{LINK_TAG}{TAG_DELIMITER}{link.Key}{TAG_DELIMITER}{link.Value}");
			}
			return linksForData;
		}

		private void ParseLink(string linkEntry)
		{
			string[] split = linkEntry.Split(TAG_DELIMITER);
			// Keeps everything after the second colon, so tooltip text may hold colons:
			// LINK_IN_TEXT:7:a:b stores a:b under key 7.
			string text = linkEntry.Substring(split[0].Length + split[1].Length + 2);
			links[int.Parse(split[1])] = text;
		}

		public void ClearLinks()
        {
			// lastLinkID is kept, so new IDs continue after the old ones.
			links.Clear();
        }
	}
}
