/*
 * Loads a fact picture for a pupil request. A cached sprite is used when present; otherwise the
 * lesson picture is fetched under a PNG extension and awaited.
 */
using UnityEngine;

public class PupilFactRequestGUI : PlayerElementFactGUIRequest
{
    protected override void TryGetPicture()
    {
        // Copied into a local so the callback sets the sprite for the id requested here, even if
        // factImageId later changes.
        string picture = factImageId;
        PictureRepository.Instance.TryGetAndPut(factImageId, PictureRepository.GetFactPicturePath(factImageId), async (cachedPicture) =>
        {
            if(cachedPicture.sprite != null)
            {
                SetFactImageSprite(cachedPicture.sprite, picture);
                return;
            }
            PictureRepository.PictureCacheObject imageData = await PictureRepository.Instance.GetLessonPicture(PictureRepository.ChangeExtensionToPNG(picture), factImage);
            SetFactImageSprite(imageData.sprite, picture);
        }, factImage);
    }
}
