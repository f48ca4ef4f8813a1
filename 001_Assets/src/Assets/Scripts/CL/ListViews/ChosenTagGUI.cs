/*
 * Shows a chosen tag by writing its label into the element's text field.
 */
namespace Assets.Scripts.CL.ListViews
{
    public class ChosenTagGUI : ViewElementGUI<ChosenTagData>
    {
        protected override void UpdateGUI()
        {
            labelText.SetText(data.Label);
        }
    }
}
