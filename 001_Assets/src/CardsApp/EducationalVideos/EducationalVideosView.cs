/*
 * A list view of video cards that can remove every card's displayed preview sprite at once.
 */
namespace CardsApp.EducationalVideos
{
    public class EducationalVideosView : FlexibleSizeDataView<EducationalVideo, EducationalVideoGUI>
    {
        public void ClearSprites()
        {
            viewElements.ForEach(gui => gui.ClearSprite());
        }
    }
}
