/*
 * A theme-screen variant of the test card. Its SetData skips stars, energy and the clock and only
 * lays out pictures. A test that the repository does not report as available shows a locked deck
 * image of the current theme instead of its pictures, and it can show a no-internet marker.
 */
using UnityEngine;

public class TestGUIThemeModel : CardsAppSchoolTestGUI
{
    [SerializeField] protected DeckImage noPurchaseDeck;
    [SerializeField] protected GameObject noInternetMarker;

    public override void SetData(object data)
    {
        BaseSetDataTestGUI(data);

        if (data == null)
        {
            return;
        }

        DisableAllImages();
        SetImages();
        SetScaleGrid(imagesGrid, gridScaleCoeff);
    }

    /// <summary>
    /// Pictures load only for tests that are not covered by the locked deck.
    /// </summary>
    public override void SetImages()
    {
        if (!ShowPurchaseWindow())
        {
            base.SetImages();
        }
    }

    /// <summary>
    /// Availability is checked with TestsRepository rather than the purchase state used by the base
    /// card. The grid is hidden while the cover is shown.
    /// </summary>
    protected override bool ShowPurchaseWindow()
    {
        //если тест не был доступен новой картой
        if (!TestsRepository.Instance.CheckAvailableTest(TestData._id))
        {
            noPurchasingTest.SetActive(true);
            noPurchaseDeck.SetImage(ThemeViewController.Instance.CurrentTheme);
            imagesGrid.gameObject.SetActive(false);
            return true;
        }

        noPurchasingTest.SetActive(false);
        imagesGrid.gameObject.SetActive(true);
        return false;
    }

    public void ShowMarket()
    {
        AppCardsGUI.ShowPurchaseByDlc(TestData.dlc);
    }

    /// <summary>
    /// Only locked cards use the marker, and it is hidden when disable is true.
    /// </summary>
    public override void NoInternetMarkerDisable(bool disable)
    {
        if (!TestsRepository.Instance.CheckAvailableTest(TestData._id))
        {
            noInternetMarker.SetActive(!disable);
        }
    }
}
