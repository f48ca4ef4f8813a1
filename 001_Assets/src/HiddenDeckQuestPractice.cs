/*
 * Swaps one stored deck id between two deck images: Show puts it on the big image and clears the
 * small one, and Hide does the reverse. SetData must run first.
 */
using UnityEngine;

public class HiddenDeckQuestPractice : MonoBehaviour, IHiddenElement
{
    [SerializeField]
    private DeckImage hidingBigDeck;
    [SerializeField]
    private DeckImage hidingSmallDeck;

    private string deckID;

    public void SetData(string deckID)
    {
        this.deckID = deckID;
    }

    public void Show()
    {
        hidingBigDeck.SetImage(deckID);
        hidingSmallDeck.SetImage(string.Empty);
    }

    public void Hide()
    {
        hidingBigDeck.SetImage(string.Empty);
        hidingSmallDeck.SetImage(deckID);
    }
}
