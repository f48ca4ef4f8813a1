/*
 * Routes clicks on a text block either to the TextEditor or to the block's UseLink via a
 * TextMeshPro link lookup, depending on CanvasCL.Mode and isWorkInEditMode. Init must supply the
 * editor before clicks or text changes arrive.
 */
using CL.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
	public class TextInputFieldClicker : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField]
		private TextBlock textBlock;

		[SerializeField]
		private TMP_Text text;

		[SerializeField]
		private bool isWorkInEditMode = false;

		private TextEditor textEditor;

		public void Init(TextEditor textEditor)
		{
			this.textEditor = textEditor;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (CanvasCL.Mode.ResolveBool(ModeCheckBool.EditIs, isWorkInEditMode))
			{
				textEditor.OnClick();
			}
			else if (CanvasCL.Mode.ResolveBool(ModeCheckBool.PlayAnd, isWorkInEditMode))
			{
				TryFindAndUseLink(eventData.position);
			}
		}

		public void OnTextChanged()
		{
			textEditor.ResetSelectionOnTextChanged();
			textEditor.OnValueChanged();
		}

		private void TryFindAndUseLink(Vector2 position)
		{
			// A negative index means no link lies under the pointer, which ends the click here;
			// Camera.main is used for the hit test.
			int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, position, Camera.main);
			if (linkIndex < 0)
			{
				return;
			}

			string linkID = text.textInfo.linkInfo[linkIndex].GetLinkID();
			textBlock.UseLink(linkID);
		}
	}
}
