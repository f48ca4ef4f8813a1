/*
 * Read-only value pairing an image id and sprite with its position in a test; only the constructor
 * sets them.
 */
using UnityEngine;

public struct ImageInTest 
{
    private string id;
    private Sprite sprite;
    private int position;

    public string ID => id;

    public Sprite Sprite
    {
        get { return sprite; }
    }

    public int Position => position;

    public ImageInTest(string id, Sprite sprite, int position)
    {
        this.id = id;
        this.sprite = sprite;
        this.position = position;
    }
}
