using UnityEngine;

public class PupilFactRequestGUI : PlayerElementFactGUIRequest
{
    protected override void TryGetPicture()
    {
        PictureRepository.Instance.TryGetAndPut(factImageId, PictureRepository.GetFactPicturePath(factImageId), async (cachedPicture) =>
        {
            // A cached sprite is used directly; otherwise the PNG form of the id is fetched from
            // the lesson pictures.
            if(cachedPicture.sprite != null)
            {
                SetFactImageSprite(cachedPicture.sprite, factImageId);
                return;
            }
            PictureRepository.PictureCacheObject imageData = await PictureRepository.Instance.GetLessonPicture(PictureRepository.ChangeExtensionToPNG(factImageId), factImage);
            SetFactImageSprite(imageData.sprite, factImageId);
        }, factImage);
    }
}
