/*
 * Base for components that load a picture by name through PictureRepository. SetImage stores the
 * name as filename and turns it into a path with GetPath, which subclasses override. It then asks
 * the repository for the picture with On as the completion callback; an empty name calls Off
 * instead.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public abstract class ResourceTexture : MonoBehaviour
{
	[SerializeField]
	protected string filename;
	protected string imageId;

	protected const string SLASH_LIN = "/";
	protected const string SLASH_WIN = @"\";
	protected const string PREFIX_PROJECTS_LIN = "projects/";
	protected const string PREFIX_PROJECTS_WIN = @"projects\";
	protected const string PREFIX_DECKS_LIN = "decks/";
	protected const string PREFIX_DECKS_WIN = @"decks\";
	protected const string PREFIX_ITEMS_LIN = "items/";
	protected const string PREFIX_ITEMS_WIN = @"items\";

	/// <summary>
	/// Starts as an empty delegate so it can be raised without a null check.
	/// </summary>
	public event Action<Sprite> OnSpriteGetted = delegate { };

	protected abstract MaskableGraphic Image { get; }
	public string ImageId => imageId;

	public virtual void On(Sprite sprite, string id)
	{
		// Listeners hear every result, including a null sprite. Only a non-null sprite clears them
		// afterwards, so each subscription fires until one load succeeds.
		OnSpriteGetted(sprite);
		if(sprite == null)
        {
            Off();
            return;
		}
		imageId = PictureRepository.RemoveExtension(Path.GetFileName(id));
		OnSpriteGetted = delegate { };
	}

	public virtual void Off() { }
	public void SetFileName(string newFileName) { filename = newFileName; }

	public virtual void SetImage(string path)
	{
		if (!string.IsNullOrEmpty(path))
		{
			SetFileName(path);
			var p = GetPath(path);
			// The built path serves as both the repository key and the load path.
			PictureRepository.Instance.TryGetAndPut(p, p, cachedPicture => { On(cachedPicture.sprite, cachedPicture.Id); }, Image);
		}
		else
		{
			Off();
		}
	}

	public virtual void SetImage(string path, Action<Sprite,string> callback)
	{
		if (!string.IsNullOrEmpty(path))
		{
			SetFileName(path);
			var p = GetPath(path);
			PictureRepository.Instance.TryGetAndPut(p, p, cachedPicture =>
			{
				On(cachedPicture.sprite, cachedPicture.Id);
				callback.Invoke(cachedPicture.sprite, cachedPicture.Id);
			}, Image);
		}
		else
		{
			Off();
		}
	}

	public virtual void Init()
	{
		SetImage(filename);
	}

	protected virtual string GetPath(string id)
	{
		return "image/" + id;
	}


}
