/*
 * Binds one purchasable item to its card. It loads the thumbnail, shows a gift marker for free
 * items not yet owned, and on selection hands the item's details to the purchase controller.
 * SetData leaves the marker shown and the selection mark hidden; ShowPurchase turns the selection
 * mark on.
 */
using UnityEngine;

public class PurchaseGUI : DataBinded
{
    [SerializeField] private ResourceSVGImage resourcePurchaseImage;
    [SerializeField] private ResourceSVGImage targetMark;
    [SerializeField] private GameObject exclamationPoint;
    private PurchaseData purchase;

    public bool GiftMarkerShow => exclamationPoint.activeSelf;
    public PurchaseData PurchaseData => purchase;

    public override void SetData(object data)
    {
        // Null data leaves the card as it was.
        if (data == null)
            return;
        // The data is expected to be a PurchaseData.
        purchase = data as PurchaseData;
        base.SetData(purchase);
        // Once the thumbnail loads, the same sprite and id go to the selection mark, so both show
        // one image.
        resourcePurchaseImage.SetImage(GetPathThumbNail(purchase.contentDlcData.thumbnail), (sprite, id) =>
        {
            targetMark.SetFileName(GetPathThumbNail(purchase.contentDlcData.thumbnail));
            targetMark.On(sprite, id);
        });
        ShowGiftMarker(true);
        SetStateThumbNail(false);
    }

    public void ShowGiftMarker(bool show)
    {
        // Shown only when requested, the tier is 0 and the id is not among the user's DLCs. An
        // owned tier-0 item, or any other tier, keeps it hidden.
        exclamationPoint.SetActive(show && purchase.tier == 0 && !DLCsRepository.Instance.MyDLCs.Contains(purchase._id));
    }

    /// <summary>
    /// e.g. id "abc" gives "setsNorlalin/abc.png".
    /// </summary>
    public static string GetPathThumbNail(string imageId) => "setsNorlalin/" + imageId + ".png"; 
    /// <summary>
    /// Description images use the same folder and extension as thumbnails.
    /// </summary>
    public static string GetPathDescriptionImage(string descriptionImageId) => "setsNorlalin/" + descriptionImageId + ".png";
    public void SetStateThumbNail( bool target)
    {
        targetMark.gameObject.SetActive(target);
    }
    public void ShowPurchase()
    {
        AudioManager.ClickSound();
        SetStateThumbNail(true);
        CardsAppPurchaseController.Instance.ShowDlc(purchase._id, purchase.contentDlcData.name, purchase.contentDlcData.description, GetPathDescriptionImage(purchase.contentDlcData.image), purchase.price);
    }


}
