/*
 * Loads a picture by id through the repository and assigns the sprite when the callback delivers
 * it; a null or empty id leaves the image unchanged.
 */
using Unity.VectorGraphics;
using UnityEngine;

public class ReportCardReward : DataBinded
{
	[SerializeField]
	private SVGImage image;

	public override void SetData(object data)
	{
		string imageId = data as string;
		base.SetData(data);
		if (!string.IsNullOrEmpty(imageId))
		{
			GetImage(imageId);
		}
	}

	private void GetImage(string imageId)
	{
		PictureRepository.Instance.TryGetAndPut(imageId, PictureRepository.GetFactPicturePath(imageId), delegate(PictureRepository.PictureCacheObject cachedPicture)
		{
			image.sprite = cachedPicture.sprite;
		}, image);
	}
}
