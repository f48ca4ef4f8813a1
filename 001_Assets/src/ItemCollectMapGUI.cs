/*
 * Shows one collectable item in a map view: its image and its collected and available counts.
 * SetData accepts an ItemCollectData, and subclasses can change how an item is drawn or where its
 * image is found.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemCollectMapGUI : DataBinded
{
    public class ItemCollectData
    {
        internal string idImage;
        internal int collectedCountItem;
        internal int availableCountItem;
    }

    [SerializeField]
    ResourceImage resourceImage = default;
    [SerializeField]
    Text collectedCount = default;
    [SerializeField]
    Text availableCount = default;


    public override void SetData(object data)
    {
        var item = data as ItemCollectData;
        // Data of any other type becomes null here, so the base class stores null and nothing more
        // is drawn.
        base.SetData(item);
        if (item == null)
            return;

        SetItem(item.idImage, item.collectedCountItem, item.availableCountItem);
    }

    protected virtual void SetItem(string item, int collected, int available)
    {
        // An item without an image id leaves the image and both counts as they were.
        if (string.IsNullOrEmpty(item)) return;

        resourceImage.SetImage(GetPath(item));

        collectedCount.text = collected.ToString();
        availableCount.text = available.ToString();
    }

    protected virtual string GetPath(string item)
    {
        // For example, the id "coin" loads the image at "items/coin".
        return "items/" + item;
    }
}
