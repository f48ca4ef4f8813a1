using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The "all content" window of the school library: the decks the product filter lets through,
/// and the fact cards and tests of the deck picked, each with its add-to-lesson button.
/// </summary>
public class AllCardsContentController : MonoBehaviour
{
    public static AllCardsContentController Instance { get; private set; }

    [SerializeField] private AllDecksView decksView;
    [SerializeField] private ListView cardsView;
    [SerializeField] private ListView testsView;

    public string CurrentTheme { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void SetDecks(List<string> decks)
    {
        decksView.DataElements = decks.Cast<object>().ToList();
    }

    public void UnSelectAllDecks()
    {
        decksView.UnSelectAll();
    }

    /// <summary>
    /// The cards and tests of the theme, in their order, limited by the product filter.
    /// </summary>
    public void ShowThemeContent(string theme)
    {
        CurrentTheme = theme;
        cardsView.DataElements = FactsController.Instance.GetFactsByTagAndFilteredByOrder(theme)
            .Where(fact => ProductFilter.ProductFilterPredicate == null || ProductFilter.ProductFilterPredicate(fact.dlc))
            .Cast<object>().ToList();
        testsView.DataElements = TestsRepository.Instance.GetTestsByTagAndFilteredByOrder(theme)
            .Where(test => ProductFilter.ProductFilterPredicate == null || ProductFilter.ProductFilterPredicate(test.dlc))
            .Cast<object>().ToList();
    }

    /// <summary>
    /// After an element is added the lesson may have reached its size limit, which disables every
    /// add button.
    /// </summary>
    public void UpdateAddToLessonButs()
    {
        foreach (var card in cardsView.ViewElements.Concat(testsView.ViewElements).OfType<CardInAllContent>())
        {
            card.SetInteractAddToLesson();
        }
    }
}
