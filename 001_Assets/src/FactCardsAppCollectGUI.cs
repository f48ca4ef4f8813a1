/*
 * Shows the collect indicator with the item image only when the data has an image path and a
 * positive remaining quantity. Otherwise it switches the indicator off, though remainQuantity is
 * stored in both cases.
 */
using System;
using Assets.Scripts.Quests;
using UnityEngine;
using UnityEngine.UI;

public class FactCardsAppCollectGUI : CardsAppCollectGUI
{
    public override void On(CollectData collectData)
    {
        remainQuantity = collectData.remainQuantity;
        if(String.IsNullOrEmpty(collectData.itemImagePath) || collectData.remainQuantity <= 0)
            Off();
        else
        {
            _resourceImage.SetImage(collectData.itemImagePath);
            _model.SetActive(true);
        }
    }
}
