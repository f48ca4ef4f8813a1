/*
 * Shows a ResourceTexture picture on the object's SpriteRenderer instead of a UI graphic.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A ResourceTexture for scene objects: the picture goes to the object's SpriteRenderer.
/// </summary>
public class ResourceSprites : ResourceTexture
{
    private SpriteRenderer _spriteRenderer;

    protected override MaskableGraphic Image => null;

    /// <summary>
    /// Cached after the first successful lookup; without the component the lookup repeats and gives
    /// null.
    /// </summary>
    private SpriteRenderer SpriteRenderer => _spriteRenderer != null ? _spriteRenderer : _spriteRenderer = GetComponent<SpriteRenderer>();

    public override void On(Sprite sprite, string id)
    {
        // The base handling runs first; a null sprite leaves the current picture.
        base.On(sprite, id);
        if (sprite != null && SpriteRenderer != null)
        {
            SpriteRenderer.sprite = sprite;
        }
    }

    /// <summary>
    /// Clears only the renderer; the base Off is not called.
    /// </summary>
    public override void Off()
    {
        if (SpriteRenderer != null)
        {
            SpriteRenderer.sprite = null;
        }
    }
}
