/*
 * Closes the purchase window on Escape only while it is shown; otherwise the key passes to other
 * listeners.
 */
using UnityEngine;

public class MarketKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape) && CardsAppPurchaseController.Instance.PurchaseWindowIsShowed)
        {
            CardsAppPurchaseController.Instance.Hide();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
