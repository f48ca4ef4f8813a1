/*
 * Checks whether a theme (deck) has fact cards or tests, filtered by ProductFilter's predicate
 * when one is set. It can also check whether the theme or any theme nested beneath it has them.
 * Child themes are read from TagRepository, facts from FactsController and tests from
 * TestsRepository.
 */
using System.Collections.Generic;
using System.Linq;

public static class CheckerDataThemeService
{
	public static bool HasAnyDataOrNestedTheme(string deck)
	{
		bool hasData = HasAnyData(deck);
		bool hasNestedTheme = HasNestedTheme(deck);
		return !(hasData || hasNestedTheme);
	}

	public static bool HasNestedTheme(string deck)
	{
		// True when the theme's tag record lists at least one child tag.
		return TagRepository.Instance.TagById(deck).tags.Count > 0;
	}

	public static bool HasAnyData(string deck)
	{
		return HasAnyFacts(deck) || HasAnyTests(deck);
	}

	/// <summary>
	/// With no ProductFilterPredicate any fact counts; with one, only facts whose dlc it accepts
	/// count. A predicate that rejects every dlc therefore reports false even for a full deck.
	/// </summary>
	public static bool HasAnyFacts(string deck)
	{
		IEnumerable<FactCard> factsByTagAndFilteredByOrder = FactsController.Instance.GetFactsByTagAndFilteredByOrder(deck);
		if (ProductFilter.ProductFilterPredicate == null)
		{
			return factsByTagAndFilteredByOrder.Any();
		}
		return factsByTagAndFilteredByOrder.Any((FactCard fact) => ProductFilter.ProductFilterPredicate(fact.dlc));
	}

	public static bool HasAnyTests(string deck)
	{
		IEnumerable<TestData> testsByTagAndFilteredByOrder = TestsRepository.Instance.GetTestsByTagAndFilteredByOrder(deck);
		if (ProductFilter.ProductFilterPredicate == null)
		{
			return testsByTagAndFilteredByOrder.Any();
		}
		return testsByTagAndFilteredByOrder.Any((TestData test) => ProductFilter.ProductFilterPredicate(test.dlc));
	}

	public static bool HasAnyDataNestedThemes(string deck)
	{
		return SearchRecursive(deck, HasAnyData);
	}

	public static bool HasAnyTestsIncludeNestedThemes(string deck)
	{
		return SearchRecursive(deck, HasAnyTests);
	}

	/// <summary>
	/// Depth-first search that checks the theme itself first, then each child subtree in list
	/// order, and stops at the first hit. A theme with no hit and no child tags returns false.
	/// </summary>
	private static bool SearchRecursive(string theme, System.Func<string, bool> search)
	{
		if (search(theme))
		{
			return true;
		}
		List<string> tags = TagRepository.Instance.TagById(theme).tags;
		if (tags.Count == 0)
		{
			return false;
		}
		foreach (string item in tags)
		{
			if (SearchRecursive(item, search))
			{
				return true;
			}
		}
		return false;
	}
}
