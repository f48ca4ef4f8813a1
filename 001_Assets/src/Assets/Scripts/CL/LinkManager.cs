/*
 * Singleton behind two link workflows for text blocks. The first is a text-tooltip dialog: its
 * confirm and delete callbacks are stored when it opens and run by SaveTextTooltip and
 * DeleteTextTooltip, which then close it. The second is a block-linking mode that holds a pending
 * TextBlock and TextEditor while block clicks go to the linker. CreateLinkToBlock or
 * ModifyLinkToBlock consume that pending state and then call DisableLinkingToBlock, which clears
 * it, restores activation clicks and the default cursor, and fires the end callback. User actions
 * are reported to the event processor under one location tag.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
	public class LinkManager : MonoBehaviour
	{
		[Header("Create text tooltip")]
		[SerializeField] private GameObject createTextTooltipWindow;
		[SerializeField] private TMP_InputField createTextTooltipInputField;
		[SerializeField] private TMP_Text confirmTextTooltipButtonText;
		[SerializeField] private Button deleteTextTooltipButton;
		[Header("Show text tooltip")]
		[SerializeField] private GameObject showTextTooltipWindow;
		[SerializeField] private TMP_Text showTextTooltipText;

		private Action<string> confirmTextTooltipAction;
		private Action deleteTextTooltipAction;

		private const string SAVE_LABEL = "interface_label_16";
		private const string EDIT_LABEL = "edit_label";
		/// <summary>
		/// Text longer than this many characters is refused by SaveTextTooltip; exactly 1500 is
		/// still accepted.
		/// </summary>
		private const int MAX_TEXT_LENGTH = 1500;
		private const string TEXT_TOO_LONG_LABEL = "newcl_label_1513";
		private const string EVENT_LOCATION = "LinkManager";

		private TextBlock textBlockThatAwaitsLinkToBlock;
		private TextEditor textEditorThatAwaitsLinkToBlock;
		private Action onEndedLinkingToBlock;
		/// <summary>
		/// -1 means no link is being edited; it is set only in EditingBlockTooltip mode and reset
		/// on every disable.
		/// </summary>
		private int modifiedLinkID = -1;

		public static LinkManager Instance { get; private set; }

		private void Awake()
		{
			// The setter lambda is the only place the private Instance setter is written.
			SingletonHelper.TrySetInstance(Instance, this, (newInstance) => Instance = newInstance);
		}

		public void CloseTextTooltipWindow()
		{
			SendEvent(UserEventType.EventType.Out, "Close text tooltip window");
			deleteTextTooltipButton.gameObject.SetActive(false);
			createTextTooltipWindow.SetActive(false);
			// Clearing here means the next create session starts empty; edit sessions overwrite
			// the field with oldText.
			createTextTooltipInputField.text = "";
		}
		public void OpenTextTooltipWindow(Action<string> confirmTextTooltipAction, bool editing, string oldText, Action deleteTextTooltipAction)
		{
			SendEvent(UserEventType.EventType.In, "Open text tooltip window");
			this.confirmTextTooltipAction = confirmTextTooltipAction;
			createTextTooltipWindow.SetActive(true);


			if (editing)
			{
				// The delete callback is replaced only when editing; in create mode the previous
				// one stays stored while its button stays hidden.
				this.deleteTextTooltipAction = deleteTextTooltipAction;
				createTextTooltipInputField.text = oldText;
				confirmTextTooltipButtonText.text = LanguageControl.languagecontrol.GetbyIndex(EDIT_LABEL);
				deleteTextTooltipButton.gameObject.SetActive(true);
			}
			else
			{
				confirmTextTooltipButtonText.text = LanguageControl.languagecontrol.GetbyIndex(SAVE_LABEL);
			}
		}
		public void SaveTextTooltip()
		{
			if (createTextTooltipInputField.text.Length > MAX_TEXT_LENGTH)
			{
				// Returns before any event or callback, leaving the window open with the text
				// intact.
				LoadingProgress.instance.RedProgramMessageShow(TEXT_TOO_LONG_LABEL, null);
				return;
			}

			SendEvent(UserEventType.EventType.SetTooltipToText, "Set tooltip to text");
			// The callback gets the field text before CloseTextTooltipWindow clears it; the order
			// matters.
			confirmTextTooltipAction?.Invoke(createTextTooltipInputField.text);
			CloseTextTooltipWindow();
		}

		public void DeleteTextTooltip()
		{
			SendEvent(UserEventType.EventType.DeleteTooltipFromText, "Delete tooltip");
			deleteTextTooltipAction?.Invoke();
			CloseTextTooltipWindow();
		}
		public void ShowTextTooltip(string text)
		{
			showTextTooltipWindow.SetActive(true);
			showTextTooltipText.text = text;
			// Resets the text position each time, so every tooltip starts at the same anchor.
			showTextTooltipText.rectTransform.anchoredPosition = new Vector2(0, 0);
		}

		private void SendEvent(UserEventType.EventType eventType, string details)
		{
			EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
		}

		public enum LinkType
		{
			Undefined,
			TextTooltip,
			BlockTooltip,
			DocumentLink
		}


		public LinkingMode Mode { get; private set; }
		public enum LinkingMode
		{
			None,
			CreatingBlockTooltip,
			EditingBlockTooltip
		}

		/// <summary>
		/// modifiedLinkID is taken only in EditingBlockTooltip mode; in create mode the field keeps
		/// its value, which is -1 after any disable.
		/// </summary>
		public void EnableLinkingToBlock(TextBlock textBlock, TextEditor textEditor, Action onEndedLinkingToBlock, LinkingMode mode = LinkingMode.CreatingBlockTooltip, int modifiedLinkID = -1)
		{
			textBlockThatAwaitsLinkToBlock = textBlock;
			textEditorThatAwaitsLinkToBlock = textEditor;
			this.onEndedLinkingToBlock = onEndedLinkingToBlock;
			Mode = mode;
			if (mode == LinkingMode.EditingBlockTooltip)
			{
				this.modifiedLinkID = modifiedLinkID;
			}
			// Linker click mode and the locked cross cursor stay until DisableLinkingToBlock
			// restores both.
			BlockClickManager.Instance.SetBlockClickMode(BlockClickMode.Linker);
			CursorChanger.Instance.SetCursorWithLocking(CursorChanger.CursorType.Cross, true);
		}
		public void DisableLinkingToBlock()
		{
			textBlockThatAwaitsLinkToBlock = null;
			textEditorThatAwaitsLinkToBlock = null;
			modifiedLinkID = -1;
			Mode = LinkingMode.None;
			// The callback runs after the pending state is cleared, so it sees Mode as None.
			onEndedLinkingToBlock?.Invoke();
			BlockClickManager.Instance.SetBlockClickMode(BlockClickMode.Activation);
			CursorChanger.Instance.SetCursorWithLocking(CursorChanger.CursorType.Default, false);
		}

		public void CreateLinkToBlock(int blockID)
		{
			SendEvent(UserEventType.EventType.CreateLinkToBlock, $"Create link to block with ID {blockID}");
			// The new ID is used both for the editor's link markup and as the block's link key;
			// TextBlock stores it as 50000 + ID.
			int linkID = textBlockThatAwaitsLinkToBlock.GetNextLinkID();
			textEditorThatAwaitsLinkToBlock.CreateLink(linkID);
			textBlockThatAwaitsLinkToBlock.SetLinkToBlock(linkID, blockID);
			DisableLinkingToBlock();
		}

		public void ModifyLinkToBlock(int blockID)
		{
			// Reuses the stored ID, so the link in the text stays and only its target block
			// changes; no event is sent here.
			textBlockThatAwaitsLinkToBlock.SetLinkToBlock(modifiedLinkID, blockID);
			DisableLinkingToBlock();
		}

		public void OnLeaveCanvas()
		{
			// Leaving the canvas cancels any pending link and hides the tooltip window.
			DisableLinkingToBlock();
			showTextTooltipWindow.SetActive(false);
		}
	}
}
