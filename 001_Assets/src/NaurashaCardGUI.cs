/*
 * Card view that adds an "unlistened" backdrop on top of CardGUI. The backdrop appears for cards
 * shown in the Earned or Opened state, is hidden once the fact is clicked, and comes back when a
 * fact closes early in a state ordered before Forgotten.
 */
using Assets.Scripts.Facts;
using UnityEngine;
using UnityEngine.UI;

public class NaurashaCardGUI : CardGUI
{
	[SerializeField]
	private GameObject unListenedCardBack;

	private void ShowUnListenedCardBackground(bool show)
	{
		unListenedCardBack.SetActive(show);
	}

	public override void OnClickFact()
    {
        base.OnClickFact();
		ShowUnListenedCardBackground(false);
	}

    protected override void OnFactClosedBeforehand(CardsState state)
    {
        base.OnFactClosedBeforehand(state);
		// Relies on the enum order: states before Forgotten get the unlistened back again.
		if (state < CardsState.Forgotten)
		{
			unListenedCardBack.SetActive(true);
		}
	}

    public override void Show(FactCard factCard, Sprite shadowDeck, bool afterForgot = false)
    {
        base.Show(factCard, shadowDeck, afterForgot);

		if (factCard.state == CardsState.Earned || factCard.state == CardsState.Opened)
        {
			ShowUnListenedCardBackground(true);
		}
    }
    public float GetWindowSize()
    {
        // Returns the width of the card window's RectTransform rect, in its local units.
        return window.GetComponent<RectTransform>().rect.width;
    }


}
