/*
 * Shows a value as a bar by scaling the SpriteMask's transform relative to its starting scale,
 * along the width, the height or the inverted height, and tints barSprite by the value's sign.
 */
using UnityEngine;

public class Bar : MonoBehaviour
{
    public enum Type
    {
        OnWidth,
        OnHeight,
        OnHeightRevert
    }
    
    public float max = 100f;
    public float current = 25f;
    public float min = 0f;
    public Type type = Type.OnWidth;
    public Color positive = Color.white;
    public Color negative = Color.white;

    [SerializeField] private SpriteRenderer barSprite;
    private SpriteMask spriteMask;
    private Vector3 initScale;
    
    void Awake()
    {
        spriteMask = GetComponent<SpriteMask>();
    }

    void Start()
    {
        // Change scales from initScale, so Start captures it before the first Change; a call made
        // before Start scales from a zero vector.
        initScale = spriteMask.transform.localScale;
        Change(current);
    }

    public void Change(float val)
    {
        current = val;
        
        if (current < min)
            current = min;
        
        if (current > max)
            current = max;

        float percent = 0;
        
        // When max is not above min, percent stays 0 and no division by zero happens.
        if (max > min)
        {
            // For min 0, max 100 and a value of 25 this gives 25, so OnWidth scales x to a quarter
            // and OnHeightRevert scales y to three quarters.
            percent = (current - min) / (max - min) * 100f;
        }

        switch (type)
        {
            case Type.OnWidth:
                ChangeRect(initScale.x / 100 * percent, initScale.y);
                break;
            
            case Type.OnHeight:
                ChangeRect(initScale.x, initScale.y / 100 * percent);
                break;
                
            case Type.OnHeightRevert:
                ChangeRect(initScale.x, initScale.y / 100 * (100-percent));
                break;
            
            default:
                ChangeRect(initScale.x, initScale.y);
                break;
        }

        // The sign check uses the clamped value, so when min is 0 or above the negative color is
        // never chosen.
        barSprite.color = current >= 0 ? positive : negative;
    }

    private void ChangeRect(float width, float height)
    {
        spriteMask.transform.localScale = new Vector3(width, height, 1);
    }
}
