/*
 * Two clickable tag GUIs and the list views that hold them. Each click sends the tag to
 * StudyTagsFilterManager as a new StudyTagData, with the label looked up by its Id and the filter
 * type kept.
 */
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;

namespace CL.Studies
{
    public class StudyTagAtSearchGUI : TabGroupGUI<StudyTagData>
    {
        public override void OnClick()
        {
            StudyTagsFilterManager.Instance.ChooseTag(
                new StudyTagData(data.Id, LanguageControl.languagecontrol.GetbyIndex(data.Id), data.FilterType));

            // Only the search-result GUI resets the search view after choosing.
            StudyTagsFilterManager.Instance.ResetTagsSearchView();
        }
    }

    public class StudyTagAtSearchingPanelGUI : TabGroupGUI<StudyTagData>
    {
        public override void OnClick()
        {
            StudyTagsFilterManager.Instance.ChooseTag(
                new StudyTagData(data.Id, LanguageControl.languagecontrol.GetbyIndex(data.Id), data.FilterType));
        }
    }
    public class StudyTagClickableAtSearchingPanelView: TabClickableGroupsListView<StudyTagData, StudyTagAtSearchingPanelGUI>
    {
        
    }

    public class StudyTagsSearchView : TabClickableGroupsListView<StudyTagData, StudyTagAtSearchGUI>
    {

    }
}
