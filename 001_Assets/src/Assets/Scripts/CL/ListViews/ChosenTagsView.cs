/*
 * List view that shows chosen tags as ChosenTagGUI elements and adds nothing further.
 */
namespace Assets.Scripts.CL.ListViews
{
    public class ChosenTagsView: ListView<ChosenTagData, ChosenTagGUI>
    { 
    }
}
