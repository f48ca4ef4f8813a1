/*
 * Edit panel for the chosen TextBlock. Init binds the TextEditor to the block and registers
 * callbacks, and the click handlers manage three link kinds: text tooltips, links to another
 * block, and document links. Each handler asks TryDetectLink whether the selection sits on a link.
 * A link of the handler's own kind is edited or removed, and a link of another kind is refused
 * with a red message. With no link, a non-empty selection is required before a new one is created;
 * its ID comes from the block, is tagged in the text, and the data is then stored on the block.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CL.UI;

namespace Assets.Scripts.CL.UI
{
	public class TextEditorView : BaseWidgetWithShowModeEditingView<TextBlock>
	{
		[SerializeField]
		private TextEditor textEditor;

		[SerializeField]
		private ChosenBlockButtonsUpdater chosenBlockButtonsUpdater;

		[SerializeField]
		private TMP_Text createLinkButtonText;

		[SerializeField]
		private Button pupilModeButton;

		[SerializeField]
		private Image pupilModeButtonImage;

		[SerializeField]
		private Sprite teacherSprite;

		[SerializeField]
		private Sprite pupilSprite;

		/// <summary>
		/// Assigned first in Init; every handler reads it.
		/// </summary>
		private TextBlock chosenBlock;

		private const string CHOOSE_TEXT_LABEL = "newcl_label_1430";

		private const string OTHER_LINK_TYPE_ALREADY_EXISTS = "newcl_label_1445";

		private const string LINK_NOT_CHOSEN_LABEL = "newcl_label_1446";

		private const string EVENT_LOCATION = "TextEditorView";

		/// <summary>
		/// Order matters: bind the editor to the block's input holder with ClearLinks, hand the
		/// block the editor, prepare the holder, set up the pupil toggle, then register
		/// OnTextBlockChosen.
		/// </summary>
		public override void Init(TextBlock entity)
		{
			chosenBlock = entity;
			base.Init(entity);

			textEditor.Init(entity.GetInputFieldHolder(), entity.ClearLinks);

			entity.InitTextEditor(textEditor);
			entity.PrepareInputFieldHolder();

			// Only blocks whose type string is "text" get the pupil toggle. The block's action is
			// added to the button before the sprite listener, and the sprite is set once now to
			// match the current state.
			if (entity.GetBlockType() == "text")
			{
				pupilModeButton.gameObject.SetActive(true);
				entity.InitPupilModeButtonEntityAction(pupilModeButton);
				InitPupilModeButtonViewAction(ChangePupilModeButtonSprite);
				ChangePupilModeButtonSprite();
			}
			else
			{
				pupilModeButton.gameObject.SetActive(false);
			}

			entity.InitAction(OnTextBlockChosen);
		}

		/// <summary>
		/// Shows the pupil sprite while the block allows pupil editing, and the teacher sprite
		/// otherwise.
		/// </summary>
		public void ChangePupilModeButtonSprite()
		{
			if (chosenBlock.GetPupilEditing())
			{
				pupilModeButtonImage.sprite = pupilSprite;
				return;
			}
			pupilModeButtonImage.sprite = teacherSprite;
		}

		private void InitPupilModeButtonViewAction(UnityEngine.Events.UnityAction action)
		{
			pupilModeButton.onClick.AddListener(action);
		}

		/// <summary>
		/// For "text" blocks the settings buttons reset on both select and deselect; the editor is
		/// visible only while state is true.
		/// </summary>
		private void OnTextBlockChosen(bool state)
		{
			if (chosenBlock.GetBlockType() == "text")
			{
				chosenBlockButtonsUpdater.SwitchSettingsToDefaultState();
			}

			textEditor.gameObject.SetActive(state);
		}

		/// <summary>
		/// An existing tooltip opens the window in edit mode with its current text. Confirming
		/// updates the text under the same ID, and deleting removes both the tag and the stored
		/// text.
		/// </summary>
		public void OnCreateTextTooltipClicked()
		{
			(bool linkDetectFlag, int linkID, int startTagPartIndex, int endTagPartIndex) = textEditor.TryDetectLink();

			if (!linkDetectFlag)
			{
				if (!CheckSelection())
				{
					return;
				}

				LinkManager.Instance.OpenTextTooltipWindow(OnNewTextTooltipConfirmed, false, string.Empty, null);
			}
			else
			{
				(LinkManager.LinkType linkType, string tooltipText) = chosenBlock.GetLinkInfo(linkID);
				if (linkType == LinkManager.LinkType.TextTooltip)
				{
					LinkManager.Instance.OpenTextTooltipWindow((string newText) => { OnEditTextTooltipConfirmed(linkID, newText); }, true, tooltipText, () => { RemoveTextTooltip(linkID, startTagPartIndex, endTagPartIndex); });
				}
				else
				{
					LoadingProgress.instance.RedProgramMessageShow(OTHER_LINK_TYPE_ALREADY_EXISTS, null, 1.5f);
				}
			}
		}

		/// <summary>
		/// The tag is cut by the part indices from TryDetectLink before the block drops the tooltip
		/// data.
		/// </summary>
		private void RemoveTextTooltip(int linkID, int startTagPartIndex, int endTagPartIndex)
		{
			textEditor.DeleteTag(startTagPartIndex, endTagPartIndex);
			chosenBlock.RemoveTextTooltip(linkID);
		}

		private void OnNewTextTooltipConfirmed(string text)
		{
			int linkID = AddTooltipLinkToText();
			chosenBlock.SetTooltip(linkID, text);
		}

		private void OnEditTextTooltipConfirmed(int linkID, string newText)
		{
			chosenBlock.SetTooltip(linkID, newText);
		}

		/// <summary>
		/// The ID is taken from the block before the text is tagged, so the tag and the block's
		/// entry share it.
		/// </summary>
		private int AddTooltipLinkToText()
		{
			int linkID = chosenBlock.GetNextLinkID();
			textEditor.CreateLink(linkID);
			return linkID;
		}

		/// <summary>
		/// Works as a toggle: pressing while LinkManager is creating or editing a block link turns
		/// linking off. Otherwise an existing block link reopens in edit mode with its ID, and a
		/// new link needs a selection. The button text turns red on start and back to black when
		/// LinkManager calls OnEndedLinkingToBlock.
		/// </summary>
		public void OnCreateLinkToBlockClicked()
		{
			if ((LinkManager.Instance.Mode == LinkManager.LinkingMode.CreatingBlockTooltip) || (LinkManager.Instance.Mode == LinkManager.LinkingMode.EditingBlockTooltip))
			{
				LinkManager.Instance.DisableLinkingToBlock();
				return;
			}

			(bool linkDetectFlag, int linkID, int startTagPartIndex, int endTagPartIndex) = textEditor.TryDetectLink();
			if (linkDetectFlag)
			{
				if (chosenBlock.GetLinkInfo(linkID).linkType == LinkManager.LinkType.BlockTooltip)
				{
					SendEvent(UserEventType.EventType.SetLinkToBlock, EVENT_LOCATION, "Set link to block");
					LinkManager.Instance.EnableLinkingToBlock(chosenBlock, textEditor, OnEndedLinkingToBlock, LinkManager.LinkingMode.EditingBlockTooltip, linkID);
					OnStartedLinkingToBlock();
				}
				else
				{
					LoadingProgress.instance.RedProgramMessageShow(OTHER_LINK_TYPE_ALREADY_EXISTS, null, 1.5f);
				}
				return;
			}

			if (!CheckSelection())
			{
				return;
			}

			SendEvent(UserEventType.EventType.SetLinkToBlock, EVENT_LOCATION, "Set link to block");
			LinkManager.Instance.EnableLinkingToBlock(chosenBlock, textEditor, OnEndedLinkingToBlock, LinkManager.LinkingMode.CreatingBlockTooltip);
			OnStartedLinkingToBlock();
		}

		/// <summary>
		/// Removes only block links; with no link under the selection, it shows the not-chosen
		/// message for one second.
		/// </summary>
		public void OnDeleteLinkToBlockClicked()
		{
			(bool linkDetectFlag, int linkID, int startTagPartIndex, int endTagPartIndex) = textEditor.TryDetectLink();
			if (linkDetectFlag)
			{
				if (chosenBlock.GetLinkInfo(linkID).linkType == LinkManager.LinkType.BlockTooltip)
				{
					SendEvent(UserEventType.EventType.DeleteLinkToBlock, EVENT_LOCATION, "Delete link to block");
					RemoveBlockTooltip(linkID, startTagPartIndex, endTagPartIndex);
				}
				else
				{
					LoadingProgress.instance.RedProgramMessageShow(OTHER_LINK_TYPE_ALREADY_EXISTS, null, 1.5f);
				}
			}
			else
			{
				LoadingProgress.instance.RedProgramMessageShow(LINK_NOT_CHOSEN_LABEL, null, 1f);
			}
		}

		private void RemoveBlockTooltip(int linkID, int startTagPartIndex, int endTagPartIndex)
		{
			textEditor.DeleteTag(startTagPartIndex, endTagPartIndex);
			chosenBlock.RemoveLinkToBlock(linkID);
		}

		/// <summary>
		/// Also a toggle: an existing document link is removed at once with no prompt. A new one
		/// opens the document library and is completed in AddLinkToDocument once a file is picked.
		/// </summary>
		public void OnLinkToPDFClicked()
		{
			(bool linkDetectFlag, int linkID, int startTagPartIndex, int endTagPartIndex) = textEditor.TryDetectLink();
			if (linkDetectFlag)
			{
				if (chosenBlock.GetLinkInfo(linkID).linkType == LinkManager.LinkType.DocumentLink)
				{
					RemoveDocumentLink(linkID, startTagPartIndex, endTagPartIndex);
				}
				else
				{
					LoadingProgress.instance.RedProgramMessageShow(OTHER_LINK_TYPE_ALREADY_EXISTS, null, 1.5f);
				}
				return;
			}

			if (!CheckSelection())
			{
				return;
			}

			FileLibrary.Instance.ShowFileLibraryForDocuments(AddLinkToDocument);
		}

		/// <summary>
		/// The picked file becomes an attachment, and the new link ID is mapped to that
		/// attachment's ID.
		/// </summary>
		private void AddLinkToDocument(string fileID)
		{
			SendEvent(UserEventType.EventType.SetLinkToPDF, EVENT_LOCATION, "Set link to PDF");
			int linkID = chosenBlock.GetNextLinkID();
			textEditor.CreateLink(linkID);

			int attachmentID = chosenBlock.AddAttachment(fileID);
			chosenBlock.SetLinkToDocument(linkID, attachmentID);
		}

		private void RemoveDocumentLink(int linkID, int startTagPartIndex, int endTagPartIndex)
		{
			textEditor.DeleteTag(startTagPartIndex, endTagPartIndex);
			chosenBlock.RemoveLinkToDocument(linkID);
		}

		private bool CheckSelection()
		{
			if (!textEditor.SelectionNotEmpty())
			{
				Debug.Log("Can't create text tooltip: selection is empty");
				LoadingProgress.instance.RedProgramMessageShow(CHOOSE_TEXT_LABEL, null, 1f);
				return false;
			}

			return true;
		}

		private void OnStartedLinkingToBlock()
		{
			createLinkButtonText.color = Color.red;
		}

		private void OnEndedLinkingToBlock()
		{
			createLinkButtonText.color = Color.black;
		}
	}
}
