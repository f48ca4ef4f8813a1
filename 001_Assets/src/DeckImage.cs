/*
 * Points ResourceImage at the deck image path image/decks/<id>.png.
 */
using UnityEngine;

public class DeckImage : ResourceImage
{
    protected override string GetPath(string id)
    {
        return "image/decks/" + id + ".png";
    }
}
