/*
 * Pupil version of a lesson fact card. Clicking plays the fact with the player UI hidden; when
 * playback ends, the callback records whether the fact was fully listened to or only seen, then
 * finishes the element with that result. SetImage uses the same cache-then-fetch path and writes
 * the fetched picture's id back to the card.
 */
using UnityEngine;

public class PupilLessonElementGUI : LessonElementCardGUI
{
    public override void OnClickFact()
    {
        factEventDetails = new FactEventDetails(_factCard._id);
        LessonPlayerController.Instance.HidePlayerUI(true);
        // += adds to any handler already attached rather than replacing it.
        _callbackAfterFact += complete =>
        {
            if (complete)
            {
                factEventDetails.FullListenFact();
            }
            else
            {
                factEventDetails.SeenFact();
            }

            // The player UI is shown again before the element finishes, reversing the hide done
            // before playback.
            LessonPlayerController.Instance.HidePlayerUI(false);
            LessonPlayerController.Instance.FinishLessonElement(
                LessonPlayerController.CompleteElementData.CardAnswer(complete));
        };
        StartPlayFactInQuestGui();
    }
    
    public override void SetImage()
    {
        PictureRepository.Instance.TryGetAndPut(_factCard.image, PictureRepository.GetFactPicturePath(_factCard.image), async (cachedPicture) =>
        {
            if(cachedPicture.sprite != null)
            {
                SetFactSprite(cachedPicture.sprite);
                return;
            }
            PictureRepository.PictureCacheObject imageData = await PictureRepository.Instance.GetLessonPicture(PictureRepository.ChangeExtensionToPNG(_factCard.image), fact);
            SetFactSprite(imageData.sprite);
                
            // Only the fetched path updates the card's image id; a cache hit leaves it unchanged.
            _factCard.UpdateImage(imageData.Id);
        }, fact);
    }
}
