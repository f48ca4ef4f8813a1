/*
 * Start-loading resource image that draws on an SVGImage component instead of a UI Image, looked
 * up lazily in the same way.
 */
using System.IO;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.UI;

public class ResourceSVGImage : InitStartResourceImage
{
	protected SVGImage _svgImage;

	protected override MaskableGraphic Image
	{
		get
		{
			return !GetImageObj() ? null : _svgImage;
		}
	}

	public override Sprite Sprite
	{
		get { return !GetImageObj() ? null : _svgImage.sprite; }
	}

	protected override bool GetImageObj()
	{
		if (_svgImage == null)
		{
			_svgImage = GetComponent<SVGImage>();
		}
		return _svgImage != null;
	}

	
	public override void On(Sprite sprite, string id)
	{
		// This does not call base.On, so OnSpriteGetted is neither raised nor reset here; a null
		// sprite simply turns the image off.
		if (sprite == null)
		{
			Off();
			return;
		}

		if (!GetImageObj())
		{
			return;
		}
		_svgImage.sprite = sprite;
		_svgImage.enabled = true;
		imageId = PictureRepository.RemoveExtension(Path.GetFileName(id));
	}

	public override void Off()
	{
		if (!GetImageObj())
		{
			return;
		}
		_svgImage.sprite = null;
		_svgImage.enabled = false;
	}
}
