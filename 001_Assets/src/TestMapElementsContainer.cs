/*
 * Holds one map page: its inspector-set serial number, background sprite, theme elements and
 * renderer. TestMapController finds a page by its serial number, gives it a map id and sets its
 * background sorting order.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestMapElementsContainer : DataBinded
{
    [SerializeField] private int serialNumberContainer;
    [SerializeField] private Sprite backGroundMap;
    [SerializeField] private List<TestMapElementGUI> testMapElements;
    [SerializeField] private SpriteRenderer spriteRenderer;

    private string mapId;

    public string MapId => mapId;
    public int SerialNumberContainer => serialNumberContainer;
    public Sprite BackGroundMap => backGroundMap;
    public List<TestMapElementGUI> TestMapElements => testMapElements;


    public override void SetData(object data)
    {
        // A null value keeps the previous mapId. Any non-string value sets it to null through the
        // as cast.
        if (data == null) return;

        mapId = data as string;
    }

    public void SetBackgroundLayer(int order)
    {
        // Set to the main canvas order so the background stays layered with the canvas.
        spriteRenderer.sortingOrder = order;
    }
}
