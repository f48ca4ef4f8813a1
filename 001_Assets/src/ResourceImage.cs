/*
 * Resource texture drawn on a UI Image found lazily on the same GameObject. When there is no
 * Image, the Image and Sprite properties return null and On and Off leave it untouched.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceImage : ResourceTexture
{
	protected Image _image;
	protected override MaskableGraphic Image
	{
		get
		{
			return !GetImageObj() ? null : _image;
		}
	}

    public virtual Sprite Sprite
    {
        get { return !GetImageObj() ? null : _image.sprite; }
    }

    protected virtual void Awake()
    {
        GetImageObj();
    }

    protected virtual bool GetImageObj()
    {
        if (_image == null)
        {
	        _image = GetComponent<Image>();
        }
        return _image != null;
    }

    public override void On(Sprite sprite, string id)
	{
        // base.On runs first, so OnSpriteGetted and imageId are handled before the sprite is
        // applied here.
        base.On(sprite, id);
		if(!GetImageObj())
        {
            return;
        }
		_image.sprite = sprite;
		_image.enabled = true;
	}

	public override void Off()
    {
        if (!GetImageObj())
        {
	        return;
        }
        _image.sprite = null;
        _image.enabled = false;
	}
}
