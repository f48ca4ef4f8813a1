/*
 * Shows a deck tile as blocked when its theme has no facts or tests anywhere in its nested themes.
 * The image colour, the mask object and a warning tooltip all change together from the one
 * isDeckBlocked flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Scripts.CL.UI;

public class BlockerDeck : MonoBehaviour
{
	[SerializeField]
	private Image image;

	[SerializeField]
	private Color blockedColor;

	[SerializeField]
	private Color normalColor;

	[SerializeField]
	private DelegateToolTipHolder blockToolTip;

	[SerializeField]
	private GameObject blockedMask;

	protected const string BLOCKED_DECK_TEXT = "interface_label_1102";

	protected const string THEME_WORD = "cardsapp_label_2";

	private bool isDeckBlocked;

	private string themeTarget;

	public bool TryBlock(string theme)
	{
		themeTarget = theme;
		// A null or empty theme never blocks; any other theme blocks only when the recursive data
		// search finds nothing.
		isDeckBlocked = (!string.IsNullOrEmpty(theme) && !CheckerDataThemeService.HasAnyDataNestedThemes(theme));
		UpdateGUI();
		return isDeckBlocked;
	}

	private void UpdateGUI()
	{
		SetUpToolTip();
		SetUpColor();
		blockedMask.SetActive(isDeckBlocked);
	}

	private void SetUpColor()
	{
		image.color = (isDeckBlocked ? blockedColor : normalColor);
	}

	private void SetUpToolTip()
	{
		blockToolTip.enabled = isDeckBlocked;
		if (!isDeckBlocked)
		{
			return;
		}
		// The display name comes from DeckSounds when it has an entry for the theme, otherwise
		// from the theme id itself. It is then localized and wrapped in «» quotes.
		string deckName = (TagRepository.Instance.DeckSounds.TryGetValue(themeTarget, out var sound) ? sound : themeTarget);
		string quotedDeck = "«" + deckName.GetLocalization() + "»";
		// Puts the quoted deck name after the localized theme word inside the localized
		// blocked-deck text, matching that word case-insensitively.
		string local = StringExtension.GetLocalization("interface_label_1102").InsertWordInTextAfterWord("cardsapp_label_2".GetLocalization(), quotedDeck, StringComparison.OrdinalIgnoreCase);
		// The tooltip returns the string captured here, so its text changes only when TryBlock
		// runs again.
		blockToolTip.LinkToolTip(() => local);
	}
}
