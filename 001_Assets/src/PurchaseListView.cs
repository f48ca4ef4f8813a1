/*
 * Lays out purchase cards and picks one to show. Setting DataElements creates a card per item and
 * drops repeats by id. SetPurchaseData then shows the first card. If a free, unowned item exists,
 * it shows that one instead, turns the gift marker on and shifts the content window to that card's
 * position.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Naurasha;

public class PurchaseListView : ScrollTaskListView
{
    [SerializeField] private GameObject contentWindow;
    /// <summary>
    /// Horizontal step per card. It is negative so that later cards shift the content to the left.
    /// </summary>
    private const float DISTANCE_BETWEEN_PURCHASE = -275;
    public readonly Dictionary<string, PurchaseGUI> purchaseGuis = new Dictionary<string, PurchaseGUI>();

    public override List<object> DataElements
    {
        get => _dataElements;
        set
        {
            // Earlier cards are not cleared, so each assignment adds to purchaseGuis and
            // viewElements.
            _dataElements = value;
            foreach (object data in _dataElements)
            {
                var tempPrefab = taskPrefab;
                GameObject tempInstance = Instantiate(tempPrefab, transform);
               PurchaseGUI purchase = tempInstance.GetComponent<PurchaseGUI>();
                purchase.SetData(data);
                // The duplicate check needs the id, so each card is bound first and destroyed
                // afterwards if its id is already present.
                if (purchaseGuis.ContainsKey(purchase.PurchaseData._id))
                {
                    Destroy(tempInstance);
                    continue;
                }
                else
                {
                    purchaseGuis.Add(purchase.PurchaseData._id, purchase);
                    viewElements.Add(purchase);
                }
            }
        }
    }

    public void SetPurchaseData(List<PurchaseData> purchaseData)
    {
        DataElements = purchaseData.Cast<object>().ToList();
        // At least one card is expected here.
        purchaseGuis.Values.First().ShowPurchase();
        ContentController.Instance.ShowGiftMarker(false);
        // Starts at -1 so the first entry gets index 0 in the dictionary's enumeration order.
        int numPurchase = -1;
        foreach (var purchaseGUI in purchaseGuis.Values)
        {
            numPurchase++;
            if (purchaseGUI.PurchaseData.tier == 0 && !DLCsRepository.Instance.MyDLCs.Contains(purchaseGUI.PurchaseData._id))
            {
                purchaseGUI.ShowPurchase();
                ContentController.Instance.ShowGiftMarker(true);
                MoveContentWindow(numPurchase);
                return;
            }
        }
    }

    public void MoveContentWindow(int numPurchase)
    {
        RectTransform moveWindow = (RectTransform)this.contentWindow.transform;
        Vector2 position = moveWindow.anchoredPosition;
        // Only x changes: index 2 gives 2 * -275 = -550, and y is kept.
        position = new Vector2(numPurchase*DISTANCE_BETWEEN_PURCHASE, position.y);
        moveWindow.anchoredPosition = position;
    }

}
